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
            bool executed = true;
            foreach (var attack in attacks)
            {
                if (attack == null) continue;
                merge.Merge(attack);
                executed &= attack.Executed;
            }
            if (executed) merge.SetExecuted();
            return merge;
        }

        /// <summary>Frees every attack of the list, then empties it.</summary>
        public static void FreeAndClear(this List<AttackContext> attacks)
        {
            foreach (var attack in attacks) attack?.Dispose();
            attacks.Clear();
        }
    }
}
