/*
 * Adds the points to the unit's attack points, then yields the ability feedback with the amount
 * put into the text; a missing unit, or a count of zero or less, changes nothing and shows
 * nothing.
 */
using System.Collections;
using Rentetor.MetalSlug.Abilities;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Gives a unit extra actions (attack points) this turn, with the feedback over it.</summary>
    [CreateAssetMenu(fileName = "ApplyBonusAction", menuName = "MetalSlug/TacticMap/ApplyBonusAction")]
    public class ApplyBonusAction : RentetorScriptableObject
    {
        [SerializeField] private string _feedback = "+[AMOUNT] Action";

        public IEnumerator AddBonusAction(CharacterInstance unit, int actionPoints, Ability ability)
        {
            if (unit.IsNull() || actionPoints <= 0) yield break;
            unit.SetAttackPoints(unit.AttackPoints + actionPoints);
            // With 2 points and the default text, the feedback reads "+2 Action".
            yield return CharacterFeedback.FeedbackAbility(_feedback.Replace("[AMOUNT]", actionPoints.ToCulture()), unit, ability);
        }
    }
}
