using System.Collections.Generic;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    public static class AttackExtensions
    {
        /// <summary>A pooled attack holding every attack of the list merged, from the first one's attacker and origin to the last one's pivot.</summary>
        public static AttackContext PoolMerge(this List<AttackContext> attacks)
        {
            var merge = StaticPooler<AttackContext>.Get();
            merge.Clear();
            if (attacks.IsNullOrEmpty()) return merge;

            var first = attacks[0];
            merge.TryReset(first.TacticMap, first.Attacker, first.Origin, attacks.Last()?.Pivot);
            merge.IsSpecialAction = first.IsSpecialAction;
            foreach (var attack in attacks) merge.Merge(attack);
            return merge;
        }
    }
}
