/*
 * After a special action, gives the user bonus movement points with feedback, but only when the
 * user has the caffeine ability.
 */
using System.Collections;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap.Path;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(CaffeinSaPostProcessor), menuName = "MetalSlug/TacticMap/SpecialActionPostProcess/" + nameof(CaffeinSaPostProcessor))]
    public class CaffeinSaPostProcessor : SpecialActionPostProcessor
    {
        [SerializeField]
        private int _bonusMovementPoints = 3;

        [SerializeField]
        private Ability _caffein;

        [SerializeField]
        private ApplyBonusMovement _bonusMovement;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            // Returning false with no routine tells the caller there is nothing to run.
            if (!context.user.HasAbility(_caffein))
            {
                postProcess = default;
                return false;
            }

            postProcess = _bonusMovement.AddBonusMovementFeedback(context.user, _bonusMovementPoints, _caffein);
            return true;
        }
    }
}
