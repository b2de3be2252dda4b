/*
 * Plays one named ability feedback through CharacterFeedback.FeedbackAbility on the user, the
 * character target or both, as chosen by _type, and gives no description text.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "CharacterFeedbacksEffect", menuName = "MetalSlug/SpecialActions/Effects/CharacterFeedbacksEffect")]
    public class CharacterFeedbacksEffect : SpecialActionEffect
    {
        private enum Feedback
        {
            User,
            Target,
            Both,
        }

        /// <summary>
        /// Chooses which character or characters receive the _feedback animation.
        /// </summary>
        [SerializeField]
        private Feedback _type;
        [SerializeField]
        private string _feedback;

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override IEnumerator Run(SAContext context)
        {
            switch (_type)
            {
                case Feedback.User:
                    yield return CharacterFeedback.FeedbackAbility(_feedback, context.user, context.ability);
                    break;
                case Feedback.Target:
                    yield return CharacterFeedback.FeedbackAbility(_feedback, context.characterTarget, context.ability);
                    break;
                // Handles Both and any other value: the two feedbacks are started together and
                // then awaited in turn, so the step lasts as long as the slower of the two.
                default:
                    var userFeedback = CoroutineHelper.StartCoroutine(CharacterFeedback.FeedbackAbility(_feedback, context.user, context.ability));
                    var targetFeedback = CoroutineHelper.StartCoroutine(CharacterFeedback.FeedbackAbility(_feedback, context.characterTarget, context.ability));
                    yield return userFeedback;
                    yield return targetFeedback;
                    break;
            }
        }
    }
}
