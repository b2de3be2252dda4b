/*
 * Grants a number of dodge points to the user or to the character on the target node, through the
 * adrenaline system's surge feedback; Clean undoes nothing.
 */
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(AddDodgeEffect), menuName = "MetalSlug/SpecialActions/Effects/" + nameof(AddDodgeEffect))]
    class AddDodgeEffect : SpecialActionEffect
    {
        //SERIALIZABLE/PUBLIC FIELDS
        [SerializeField] int _gainedDodge = 1;
        [SerializeField] bool _targetSelf;
        [SerializeField] ApplyAdrenaline _applyAdrenaline;

        [SerializeField, ContextualizedText] string _description = "Add [DODGE] Dodge to the target";
        //METHODS

        #region INTERFACE
        public override EffectDescription GetDescription() => new(_description.Replace("[DODGE]", _gainedDodge.ToCulture()));

        public override IEnumerator Run(SAContext context)
        {
            CharacterInstance unit = null;
            if (_targetSelf)
                unit = context.user;
            else
                context.tacticMap.TryFindCharacterOnNode(context.targetNode, out unit);

            // When no character stands on the target node, unit stays null and nothing is granted;
            // a gain of zero or less also skips the feedback.
            if (unit.IsNotNull() && _gainedDodge > 0)
                yield return _applyAdrenaline.AddSurgeFeedback(unit, _gainedDodge, context.ability);
        }

        public override IEnumerator Clean(SAContext context)
        {
            // Returning null means there is nothing to wait for and nothing to undo.
            return null;
        }

        #endregion INTERFACE
    }

}
