/*
 * Moves all of the user's surge onto the character on the target node. A prepare animation with a
 * looping preview plays while targeting, and a run animation plays when the effect is applied.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "TransferDodgeEffect", menuName = "MetalSlug/SpecialActions/Effects/TransferDodgeEffect")]
    internal class TransferDodgeEffect : SpecialActionEffect
    {
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;
        [SerializeField] private string _prepareAnimation;
        [SerializeField] private string _previewLoopAnimation;
        [SerializeField] private string _runAnimation;
        
        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override IEnumerator Prepare(SAContext context)
        {
            // The prepare animation plays once, then the preview loop continues, facing SE.
            return context.user.PlayAnimThenLoop(_prepareAnimation, _previewLoopAnimation, EDirection.SE);
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            // Resets the user to idle only when the effect never ran, since Run's animation
            // already ends in idle.
            if (!context.hasBeenRun)
                context.user.PlayIdle();
            return base.CleanPrepare(context);
        }

        public override IEnumerator Run(SAContext context)
        {
            // With no character on the target node, nothing is transferred or animated.
            if (!context.tacticMap.TryFindCharacterOnNode(context.targetNode, out var target))
                yield break;

            // The amount is read once, so the user loses exactly what the target gains. For
            // example, surge 3 gives -3 to the user and +3 to the target.
            int surge = context.user.Surge;
            // The three coroutines start together and run in parallel. The waits below finish only
            // once all three are done, whatever order they complete in.
            var remove = CoroutineHelper.StartCoroutine(_applyAdrenaline.AddSurgeFeedback(context.user, -surge, context.ability));
            var add = CoroutineHelper.StartCoroutine(_applyAdrenaline.AddSurgeFeedback(target, surge, context.ability));
            var anim = CoroutineHelper.StartCoroutine(context.user.PlayAnimThenIdle(_runAnimation, EDirection.SE));

            yield return remove;
            yield return add;
            yield return anim;
        }

        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }
    }
}
