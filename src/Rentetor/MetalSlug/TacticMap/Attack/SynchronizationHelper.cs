using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>Finds what a unit's synchronized (follow-up) attacks aim at.</summary>
    public static class SynchronizationHelper
    {
        /// <summary>
        /// The nearest tile in the unit's range (its shot lines) where a living unit of another
        /// side stands. On success target is that tile.
        /// </summary>
        public static bool TryGetPerpetualActionTarget(TacticMapGraph tacticMap, CharacterInstance unit, RangeComputer range, ref Node target)
        {
            using (var attack = StaticPooler<AttackContext>.Get())
            {
                attack.TryReset(tacticMap, unit, unit.CurrentNode, unit.CurrentNode);
                range.Apply(attack);
                Node best = null;
                foreach (var node in attack.RangeContext.Nodes)
                {
                    if (!tacticMap.TryFindCharacterOnNode(node, out var other) || !other.Alive || other.Party == unit.Party) continue;
                    if (best == null || unit.CurrentNode.Distance(node) < unit.CurrentNode.Distance(best)) best = node;
                }
                if (best == null) return false;
                target = best;
                return true;
            }
        }
    }
}
