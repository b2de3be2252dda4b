/*
 * Gives the user back the adrenaline cost of the selected special action. Prepare computes that
 * cost from the user and the tracked data and stores it. Run then adds the stored amount with
 * feedback. Run therefore depends on Prepare having been called first; otherwise it grants 0 or an
 * older value.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "RefundAdrenalineEffect", menuName = "MetalSlug/SpecialActions/Effects/RefundAdrenalineEffect")]
    class RefundAdrenalineEffect : SpecialActionEffect
    {
        [SerializeField] private UnitsTrackedData _trackedData;
        [SerializeField, ContextualizedText] private string _description = "Refund the Adrenaline consumed to use this Special Action";

        [SerializeField] private ApplyAdrenaline _applyAdrenaline;
        
        /// <summary>
        /// Holds the value from the latest Prepare. The asset itself keeps this state between uses.
        /// </summary>
        private int CostBeforeUse { get; set; }
        
        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_description);
        }

        public override IEnumerator Prepare(SAContext context)
        {
            // Read here rather than in Run, so the refund is the cost as it stood before the
            // action was used.
            CostBeforeUse = context.selectedSpecialAction.AdrenalineCost(context.user, _trackedData);
            return base.Prepare(context);
        }

        public override IEnumerator Run(SAContext context)
        {
            return _applyAdrenaline.AddAdrenalineFeedback(context.user, CostBeforeUse, context.ability);
        }

        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }
    }
}
