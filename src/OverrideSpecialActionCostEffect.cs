/*
 * Overrides the special action's cost through the shared tracked unit data when the effect runs,
 * then shows a feedback line on the user. Clean does nothing.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using UnityEngine;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverrideSpecialActionCostEffect", menuName = "MetalSlug/SpecialActions/Effects/OverrideSpecialActionCostEffect")]
    internal class OverrideSpecialActionCostEffect : SpecialActionEffect
    {
        [SerializeField]
        private UnitsTrackedData _trackedData;
        [SerializeField]
        private int _overridenCost;
        [SerializeField]
        private int _usesUntilCostReset = 1;
        [SerializeField]
        private string _feedback = "ADR cost override";

        [SerializeField, ContextualizedText]
        private string _description = "Make the Special Action available again immediately";

        /// <summary>
        /// "[COST]" and "[USES]" are replaced with culture-formatted numbers. For example, a cost
        /// of 0 with 1 use turns "[COST] for [USES] use" into "0 for 1 use". The default text
        /// contains neither placeholder, so it is returned unchanged.
        /// </summary>
        public override EffectDescription GetDescription() => new EffectDescription(_description
            .Replace("[COST]", _overridenCost.ToCulture())
            .Replace("[USES]", _usesUntilCostReset.ToCulture()));

        public override IEnumerator Run(SAContext context)
        {
            // The override cost and the number of uses it lasts for are handed to the tracked
            // data, which is not reset in Clean.
            _trackedData.OverrideSpecialActionCost(context, _overridenCost, _usesUntilCostReset);
            yield return CharacterFeedback.FeedbackAbility(_feedback, context.user, context.ability);
        }

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
    }
}
