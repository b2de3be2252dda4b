// Stand-in for the game's floating feedback texts over a unit (drawn only): it shows nothing and
// finishes at once.
using System.Collections;
using Rentetor.MetalSlug.Abilities;

namespace Rentetor.MetalSlug.TacticMap
{
    public static class CharacterFeedback
    {
        /// <summary>Shows a text over the unit, as coming from the ability.</summary>
        public static IEnumerator FeedbackAbility(string text, CharacterInstance unit, Ability ability)
        {
            yield break;
        }

        /// <summary>Shows a text over the unit, as coming from the status.</summary>
        public static IEnumerator FeedbackStatus(string text, CharacterInstance unit, Status status)
        {
            yield break;
        }
    }
}
