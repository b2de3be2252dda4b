// Stand-in for the game's floating feedback texts over a unit (drawn only): it shows nothing and
// finishes at once, but keeps the feedbacks asked for, in order.
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;

namespace Rentetor.MetalSlug.TacticMap
{
    public static class CharacterFeedback
    {
        /// <summary>Every feedback shown: its text, the unit and the ability or status it comes from.</summary>
        public static readonly List<(string text, CharacterInstance unit, object source)> Shown = new List<(string, CharacterInstance, object)>();

        /// <summary>Shows a text over the unit, as coming from the ability.</summary>
        public static IEnumerator FeedbackAbility(string text, CharacterInstance unit, Ability ability)
        {
            Shown.Add((text, unit, ability));
            yield break;
        }

        /// <summary>Shows a text over the unit, as coming from the status.</summary>
        public static IEnumerator FeedbackStatus(string text, CharacterInstance unit, Status status)
        {
            Shown.Add((text, unit, status));
            yield break;
        }
    }
}
