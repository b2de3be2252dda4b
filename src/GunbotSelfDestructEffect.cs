/*
 * Makes the acting unit destroy itself: after a short frame delay it plays a self-destruct
 * animation, hides, and is killed at once. The gunbot post-processor then runs a cleanup coroutine
 * if it supplies one. The preview shows the unit's one-shot attack centred on its own node.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using System.Collections;
using UnityEngine;
using static Rentetor.MetalSlug.TacticMap.CharacterInstanceExtensions;
using static Rentetor.MetalSlug.TacticMap.EntityExtensions;
using static Rentetor.MetalSlug.TacticMap.SpecialActionExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class GunbotSelfDestructEffect : SpecialActionEffect
    {
        // --- Fields ---

        [SerializeField] private int _framesDelay = 4;
        [SerializeField] private string _anim = "selfDestruct";
        [SerializeField] private GunbotDestroyedAttackPostProcessor _postProcessor = null;
        

        // --- SpecialActionEffect ---

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override void UpdateEffect(SAContext context)
        {
            using (var attack = context.user.GetOneShotAttack(context.tacticMap))
            {
                // The one-shot attack is only shown and then disposed; Run does not perform it.
                context.ShowAttack(context.user.CurrentNode, attack);
            }
        }

        public override IEnumerator Run(SAContext context)
        {
            yield return _framesDelay.WaitForFrames();

            yield return context.user.PlayAnimThenHide(_anim);
            // The unit is killed only after the animation has played and the unit has been hidden.
            context.user.KillImmediate(true);

            // The cleanup coroutine is awaited only when TryCleanDeadGunbot returns true.
            if(_postProcessor.TryCleanDeadGunbot(out IEnumerator result))
                yield return result;
        }

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
    }
}
