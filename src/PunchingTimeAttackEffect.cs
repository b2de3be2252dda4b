/*
 * After an attack, grants the user adrenaline surge equal to the number of targets hit times
 * _dodgeGain, with feedback. For example, 3 targets hit at a gain of 1 gives 3, and no hits gives
 * nothing.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "PunchingTimeAttackEffect", menuName = "MetalSlug/SpecialActions/Effects/PunchingTimeAttackEffect")]
    class PunchingTimeAttackEffect : AttackEffect
    {
        [Header("Dodge")]
        [SerializeField] private TacticMap.Adrenaline.ApplyAdrenaline _applyAdrenaline;
        [SerializeField] private int _dodgeGain = 1;

        protected override IEnumerator CustomPostProcessAttack(SAContext context, TacticMap.AttackContext attack)
        {
            var value = attack.CountTargetsHit() * _dodgeGain;

            // A zero or negative gain also skips the feedback.
            if (value <= 0)
            {
                yield break;
            }

            yield return _applyAdrenaline.AddSurgeFeedback(context.user, value, context.ability);
        }
    }
}
