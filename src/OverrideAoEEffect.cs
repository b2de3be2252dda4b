/*
 * Points the shared AoE pattern reference at the configured pattern during preparation and sets it
 * back to null in CleanPrepare. Run and Clean do nothing. The description substitutes the
 * pattern's own descriptor text into the authored string.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverrideAoEEffect", menuName = "MetalSlug/SpecialActions/Effects/OverrideAoEEffect")]
    internal class OverrideAoEEffect : SpecialActionEffect
    {
        [SerializeField]
        private AoEPatron _overridenAoe;
        [SerializeField]
        private AoEPatronReference _overrideAoEReference;
        [SerializeField]
        private AoEPatronDescriptor _aoeDescriptor;
        [SerializeField, ContextualizedText]
        private string _description;

        private bool ShowOverridePatron => _overridenAoe == null;

        public override EffectDescription GetDescription()
        {
            // Every "[AOE]" placeholder is replaced with the descriptor text for _overridenAoe.
            // For example, "Hits [AOE]" becomes "Hits " followed by that text.
            return new EffectDescription(_description
                .Replace("[AOE]", _aoeDescriptor.GetDescription(_overridenAoe).Description));
        }

        public override IEnumerator Prepare(SAContext context)
        {
            // This is set before the base Prepare enumerator is returned, so the override is in
            // place as soon as Prepare is called.
            _overrideAoEReference.SetObject(_overridenAoe);
            return base.Prepare(context);
        }

        public override IEnumerator Run(SAContext context) => CoroutineHelper.NoWait;

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

        public override IEnumerator CleanPrepare(SAContext context)
        {
            _overrideAoEReference.SetObject(null);
            return base.CleanPrepare(context);
        }
    }
}
