using System.Collections;
using Rentetor.MetalSlug.Abilities;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Path
{
    /// <summary>
    /// Gives a unit extra tiles to move this turn; a unit that has no move left gets one to spend
    /// them. With the feedback over it.
    /// </summary>
    [CreateAssetMenu(fileName = "ApplyBonusMovement", menuName = "MetalSlug/TacticMap/ApplyBonusMovement")]
    public class ApplyBonusMovement : RentetorScriptableObject
    {
        [SerializeField] private string _feedback = "+[AMOUNT] Move";

        public void AddBonusMovement(CharacterInstance unit, int movementPoints)
        {
            if (unit.IsNull() || movementPoints <= 0) return;
            unit.SetMovementPoints(unit.MovementPoints + movementPoints);
            if (unit.MovementActionPoints <= 0) unit.SetMovementActionPoints(1);
        }

        public IEnumerator AddBonusMovementFeedback(CharacterInstance unit, int movementPoints, Ability ability)
        {
            if (unit.IsNull() || movementPoints <= 0) yield break;
            AddBonusMovement(unit, movementPoints);
            yield return CharacterFeedback.FeedbackAbility(_feedback.Replace("[AMOUNT]", movementPoints.ToCulture()), unit, ability);
        }
    }
}
