/*
 * Changes a character's adrenaline by applying a modifier to its current value and adding the
 * difference, targeting either the user or the character on the target node. While the action is
 * being aimed, UpdateEffect shows a preview of that gain and records the target and amount.
 * CleanBeforeUpdate, CleanPrepare and Run use that record to remove exactly the preview that was
 * shown. Run clears the preview before granting the real gain.
 */
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(AdrenalineModifierEffect), menuName = "MetalSlug/SpecialActions/Effects/" + nameof(AdrenalineModifierEffect))]
    class AdrenalineModifierEffect : SpecialActionEffect
    {
        //SERIALIZABLE/PUBLIC FIELDS
        [SerializeField] bool _targetSelf;
        [SerializeField] ApplyAdrenaline _applyAdrenaline;
        [SerializeField] protected ModifierImplementation _modifier;
        [SerializeField, ContextualizedText] string _description;

        //PRIVATE/PROTECTED FIELDS
        private CharacterInstance _previewTarget;
        /// <summary>
        /// Together with _previewTarget, records the preview now shown, so that the same amount can
        /// be withdrawn even if the target's adrenaline has changed in the meantime.
        /// </summary>
        private int _previewAdrenaline;
        //METHODS

        #region INTERFACE
        public override EffectDescription GetDescription() => new(_description.Replace("[MODIFIER]", _modifier.ToString()));

        public override void UpdateEffect(SAContext context)
        {
            var target = GetTarget(context);
            if (target.IsNull())
            {
                return;
            }

            var toAdd = GetAdrenalineToAdd(target);
            _applyAdrenaline.PreviewAdrenaline(target, toAdd, true);
            _previewTarget = target;
            _previewAdrenaline = toAdd;
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
            TryClearPreview();
        }

        public override IEnumerator Run(SAContext context)
        {
            TryClearPreview();

            var target = GetTarget(context);
            if (target.IsNull())
            {
                return null;
            }
            var toAdd = GetAdrenalineToAdd(target);
            // The amount is worked out again from the current adrenaline, not taken from the
            // stored preview.
            return _applyAdrenaline.AddAdrenalineFeedback(target, toAdd, context.ability);
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            TryClearPreview();
            yield break;
        }
        #endregion INTERFACE

        CharacterInstance GetTarget(SAContext context)
        {
            CharacterInstance target;
            if (_targetSelf)
                target = context.user;
            else
                context.tacticMap.TryFindCharacterOnNode(context.targetNode, out target);
            return target;
        }

        /// <summary>
        /// Returns the change, not the new value: if the modifier turns 20 adrenaline into 30, 10
        /// is added, and a modifier that lowers the value gives a negative amount.
        /// </summary>
        int GetAdrenalineToAdd(CharacterInstance target)
        {
            var adrenaline = target.Adrenaline;
            adrenaline = _modifier.GetModifiedValue(adrenaline);
            return adrenaline - target.Adrenaline;
        }

        void TryClearPreview()
        {
            // After the preview is withdrawn the record is reset, so a repeated call finds no
            // target and does nothing.
            if (_previewTarget.IsNotNull())
            {
                _applyAdrenaline.PreviewAdrenaline(_previewTarget, _previewAdrenaline, false);
                _previewTarget = null;
                _previewAdrenaline = 0;
            }
        }
    }

}
