using System.Collections;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Helpers the special actions' files import statically from the tactic map.</summary>
    public static class SpecialActionExtensions
    {
        /// <summary>Waits that many frames.</summary>
        public static IEnumerator WaitForFrames(this int frames) => Tick.WaitForFrames(frames);

        /// <summary>Shows the attack: the damage each unit would take, added to what is shown already.</summary>
        public static void ShowAttack(this SAContext context, Pathfinding.Node pivot, AttackContext attack)
        {
            if (attack == null) return;
            var targets = attack.TargetsContext.Targets;
            for (int i = 0; i < targets.Count; i++)
            {
                var unit = targets[i].Character;
                if (unit == null) continue;
                context.previewedDamages.TryGetValue(unit, out int damage);
                context.previewedDamages[unit] = damage + attack.GetDamage(i);
            }
        }
    }
}
