/*
 * Makes the user's selected special action available again, then shows a feedback text over the
 * user; the feedback text and the description are set in the inspector.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "SetActionAvailableEffect", menuName = "MetalSlug/SpecialActions/Effects/SetActionAvailableEffect")]
    class SetActionAvailableEffect : SpecialActionEffect
    {
        [SerializeField] private string _feedback = "+1 Action";
        [SerializeField, ContextualizedText] private string _description = "Make the Special Action available again immediately";

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_description);
        }

        public override IEnumerator Run(SAContext context)
        {
            // Availability is restored before the feedback coroutine, so it is already in effect
            // while the feedback plays.
            context.user.ForceAvailable(context.selectedSpecialAction);
            yield return CharacterFeedback.FeedbackAbility(_feedback, context.user, context.ability);
        }

        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }
    }
}
