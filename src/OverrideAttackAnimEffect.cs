/*
 * During Run, records the configured attack animation name for the user in the shared override
 * context; Clean clears it. It has no description (null).
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverrideAttackAnimEffect", menuName = "MetalSlug/SpecialActions/Effects/OverrideAttackAnimEffect")]
    internal class OverrideAttackAnimEffect : SpecialActionEffect
    {
        [SerializeField]
        private string _overridenAnim;
        [SerializeField]
        private AttackAnimationOverrideContext _overrideAnimReference;

        public override EffectDescription GetDescription() => null;

        public override IEnumerator Run(SAContext context)
        {
            // The override is set synchronously, and Run completes immediately through NoWait.
            _overrideAnimReference.Set(context.user, _overridenAnim);
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator Clean(SAContext context)
        {
            _overrideAnimReference.Clear();
            return CoroutineHelper.NoWait;
        }
    }
}
