/*
 * After a special action, gives the anticipation status to every moved unit that has the
 * anticipation ability but does not have the status yet. The path effects of the action decide
 * which units count as moved. The status is applied to one unit at a time, and each application is
 * waited on before the next.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.SpecialActions;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(AnticipationSaPostProcessor), menuName = "MetalSlug/TacticMap/SpecialActionPostProcess/" + nameof(AnticipationSaPostProcessor))]
    internal class AnticipationSaPostProcessor : SpecialActionPostProcessor
    {
        [SerializeField]
        private Ability _anticipation;
        [SerializeField]
        private Status _anticipationWeapons;
        [SerializeField]
        private string _feedback = "Anticipation";

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(SAContext context)
        {
            // Actions that are not a concrete SpecialAction have no effects to inspect, so nothing
            // happens.
            if (context.selectedSpecialAction is not SpecialAction sa)
            {
                yield break;
            }

            using var effectsPool = sa.PoolEffects<IPathEffect>(out var effects);
            using var movedPool = Tools.PoolableList<CharacterInstance>.Pool(out var moved);

            // Each path effect adds the units it moved to one shared pooled list.
            foreach (var effect in effects)
            {
                effect.FillMoved(context, moved);
            }

            foreach (var unit in moved)
            {
                // The status check runs again after each application, so a unit that already has
                // the status is skipped.
                if (unit.HasAbility(_anticipation) && !unit.HasStatus(_anticipationWeapons))
                {
                    // The unit is both the source and the target of the status, and the ability is
                    // credited as the bonus owner.
                    yield return ApplyStatus.Apply(unit, null, unit, _anticipationWeapons, bonusOwner: _anticipation, feedbackValue: _feedback);
                }
            }
        }
    }
}
