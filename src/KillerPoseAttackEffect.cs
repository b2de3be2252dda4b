/*
 * Attack effect that gives the user a temporary override ability when the attack kills at least
 * _minimumUnitsKilledForBonus units. The preview adds the ability just around the base preview and
 * removes it right after. The real attack adds it in pre-processing and removes it in
 * post-processing, which also plays a bonus sound.
 */
using System.Collections;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "KillerPoseAttackEffect", menuName = "MetalSlug/SpecialActions/Effects/KillerPoseAttackEffect")]
    internal class KillerPoseAttackEffect : AttackEffect
    {
        [Space(10)]
        [Header("Killer Pose")]
        [SerializeField] private int _minimumUnitsKilledForBonus = 3;
        [SerializeField] private Ability _overrideBurst;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _bonusSfx;
        private AddTemporaryAbilityScope BonusScope { get; set; }
        
        protected override void Preview(SAContext context, Node target, AttackContext attack)
        {
            if (TriggerBonus(attack))
            {
                // Added only while the base preview runs, so the shown outcome includes the bonus
                // ability and the user is left unchanged afterwards.
                BonusScope = AddTemporaryAbilityScope.Pool(context.user, _overrideBurst);
            }
            base.Preview(context, target, attack);
            
            if (BonusScope != null)
            {
                BonusScope.Dispose();
                BonusScope = null;
            }
        }

        protected override IEnumerator CustomPreProcessAttack(SAContext context, AttackContext attack)
        {
            if (TriggerBonus(attack))
            {
                BonusScope = AddTemporaryAbilityScope.Pool(context.user, _overrideBurst);
            }
            return base.CustomPreProcessAttack(context, attack);
        }

        protected override IEnumerator CustomPostProcessAttack(SAContext context, AttackContext attack)
        {
            if (BonusScope != null)
            {
                BonusScope.Dispose();
                BonusScope = null;
                
                _audioPlayer.SafePlay(_bonusSfx);
            }
            
            yield break;
        }

        private bool TriggerBonus(AttackContext attack)
        {
            // Kills are counted recursively through the attack, so with the default minimum of 3,
            // three kills trigger the bonus and two do not.
            return attack.CountTargetsKilledRecursive() >= _minimumUnitsKilledForBonus;
        }
    }
}
