namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>What a special action shows on the map as its preview.</summary>
    public static class SpecialActionExtensions
    {
        /// <summary>Shows the attack from its pivot: the damage each unit would take, added to what is shown already.</summary>
        public static void ShowAttack(this SAContext context, Pathfinding.Node pivot, AttackContext attack)
        {
            if (attack == null) return;
            if (pivot != null) context.previewedAttackPivots.Add(pivot);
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
