/*
 * Calls PopTarget on the context when run and does nothing on clean. Both steps return NoWait, so
 * neither holds up the effect sequence.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "PopTargetEffect", menuName = "MetalSlug/SpecialActions/Effects/PopTargetEffect")]
    class PopTargetEffect : SpecialActionEffect
    {
        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override IEnumerator Run(TacticMap.SAContext context)
        {
            context.PopTarget();
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator Clean(TacticMap.SAContext context)
        {
            return CoroutineHelper.NoWait;
        }
    }
}
