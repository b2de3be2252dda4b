/*
 * Extends the move-and-attack effect with bonus effects, which run in list order and are each
 * awaited. They run when the number of enemies or bosses the attack reached falls within a
 * configured range. The check happens in the attack post-process hook, before the attack context
 * is disposed.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "MoveAndAttackWithBonusesEffect", menuName = "MetalSlug/SpecialActions/Effects/MoveAndAttackWithBonusesEffect")]
    internal class MoveAndAttackWithBonusesEffect : MoveAndAttackTarget
    {
        [Header("Targets count bonus")]
        [SerializeField, Space(10f)] private int _minimumUnitsHitForBonus = 3;
        /// <summary>
        /// Zero means there is no upper limit.
        /// </summary>
        [SerializeField] private int _maximumUnitsHitForBonus  = 0;
        [SerializeField] private bool _requiresKillsForBonus = false;
        [SerializeField] private bool _requiresTargetsAliveForBonus = false;
        [SerializeField] private List<SpecialActionEffect> _bonusEffects;

        /// <summary>
        /// When both limits are zero, the bonus is disabled entirely.
        /// </summary>
        private bool HasBonus => _minimumUnitsHitForBonus > 0 || _maximumUnitsHitForBonus > 0;

        protected override IEnumerator CustomPostProcessAttack(SAContext context, AttackContext attack)
        {
            if(TriggerBonus(attack))
            {
                foreach(SpecialActionEffect effect in _bonusEffects)
                {
                    yield return effect.Run(context);
                }
            }
        }

        /// <summary>
        /// Example: with minimum 3 and maximum 5, 3 to 5 hits trigger the bonus and 2 or 6 do not.
        /// With minimum 0 and maximum 2, 0 to 2 hits trigger it.
        /// </summary>
        private bool TriggerBonus(AttackContext attack)
        {
            if(!HasBonus)
                return false;

            int hits = GetHits(attack);
            if(_maximumUnitsHitForBonus > 0 && hits > _maximumUnitsHitForBonus)
                return false;
            return hits >= _minimumUnitsHitForBonus;
        }

        private int GetHits(AttackContext attack)
        {
            int hits = 0;
            // The alive check takes precedence: _requiresKillsForBonus is ignored when this flag
            // is set.
            if(_requiresTargetsAliveForBonus)
            {
                using(attack.PoolEnemiesOrBossHitRecursive(out var targets))
                    foreach(var target in targets)
                        if(target.IsAlive())
                            hits++;
            }
            else 
                hits = _requiresKillsForBonus ? attack.CountEnemiesOrBossKilledRecursive() : attack.CountEnemiesOrBossHitRecursive();
            return hits;
        }
    }
}
