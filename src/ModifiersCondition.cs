/*
 * A special-action condition on whether the unit carries _modifiers. Preview modifiers are
 * ignored, and it does not restrict targets. The check is inverted by _hasModifiers. Its text
 * inserts the descriptor's wording of the modifiers, joined by _separator, into _description at
 * [MODIFIERS].
 */
namespace Rentetor.MetalSlug.SpecialActions {
    using Rentetor.MetalSlug.Characteristics;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.Tools;

    using UnityEngine;

    [CreateAssetMenu(fileName = "ModifiersCondition", menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(ModifiersCondition))]
    internal class ModifiersCondition : SpecialActionCondition {
        [SerializeField, ContextualizedText] private string _description = "Unit hasn't [MODIFIERS] already.";

        [SerializeField] private Modifiers _modifiers;
        [SerializeField] private string _separator = " and ";

        /// <summary>
        /// When false, the unit must not already carry the modifiers; when true, it must carry
        /// them. The default _description wording matches only the false case.
        /// </summary>
        [SerializeField] private bool _hasModifiers;

        [SerializeField] private ModifiersDescriptor _descriptor;

        public override string ToString() => _description.Replace("[MODIFIERS]", _descriptor.GetDescription(_modifiers, _separator).Description);
        public override ConditionDescription GetDescription() => new ConditionDescription { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit) {
            if (!_hasModifiers) {
                return !unit.ContainsModifiersIgnorePreview(_modifiers);
            }

            return unit.ContainsModifiersIgnorePreview(_modifiers);
        }

        public override bool CanValidate(SAContext context, Pathfinding.Node target) => true;
    }
}
