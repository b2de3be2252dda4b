/*
 * Turns entries of the special-actions table into ability tooltip text and a type label that
 * carries the adrenaline cost. Both lookups go through _table, so an ability that is not in the
 * table gets neither a description nor a type. The description is built from the proxy's own
 * conditions and effects only when the proxy is a SpecialAction. The cost shown depends on the
 * unit selected at the time of the call.
 */
namespace Rentetor.MetalSlug.SpecialActions {
    using Rentetor.MetalSlug.Abilities;
    using Rentetor.MetalSlug.Abilities.Descriptions;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.MetalSlug.TacticMap.Characters;
    using Rentetor.Tools;
    using Rentetor.Tools.Extensions;

    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    [CreateAssetMenu(fileName = "AbilitySpecialActionsDescriptor", menuName = "MetalSlug/SpecialActions/" + nameof(AbilitySpecialActionsDescriptor))]
    internal class AbilitySpecialActionsDescriptor : AbilityDescriptor {
        [Header("Description")]
        [SerializeField, ContextualizedText] private string _format = "Special Action!\nConditions:\n- [CONDITIONS]\nEffects:\n- [EFFECTS]";
        [SerializeField, TextArea] private string _separator = "\n- ";
        [Header("Type")]
        [SerializeField, ContextualizedText] private string _fullTypeFormat = "[SpecialAction]";
        [SerializeField, ContextualizedText] private string _shortTypeFormat = "<link=\"Adrenaline\">[COST]</link>";
        [SerializeField, ContextualizedText] private string _consumeAllAdrenalineCost = "All";

        [SerializeField] private AbilitySpecialActionsTable _table;
        [SerializeField] private CharacterInstanceReference _selectedUnit;
        [SerializeField] private UnitsTrackedData _trackedData;

        /// <summary>
        /// Looks the ability up in the table and returns false with a default description when it
        /// is missing. A proxy that is not a SpecialAction still succeeds, but only gets the bare
        /// "Special Action!" text. For a SpecialAction, each condition's description and each
        /// effect description are joined with _separator and inserted into _format.
        /// </summary>
        public override bool TryGetDescription(Ability ability, out AbilityDescription description) {
            if (_table.TryGetValue(ability, out SpecialActionProxy proxy)) {
                string desc = "Special Action!";
                if (proxy is SpecialAction sa) {
                    string conditions = sa.Conditions.ConvertAll(cc => cc.GetDescription()).Join(_separator);
                    string effects = string.Empty;
                    using (PoolableList<EffectDescription> list = PoolableList<EffectDescription>.Pool()) {
                        foreach (SpecialActionEffect effect in sa.Effects) {
                            // Skips null effect descriptions and repeated ones, so several effects
                            // with the same description show as one line.
                            list.List.AddNotNullNoDuplicate(effect.GetDescription());
                        }
                        effects = list.List.Join(_separator);
                    }

                    // _format must contain the [CONDITIONS] and [EFFECTS] placeholders; any
                    // placeholder left out of the format simply drops that part of the text.
                    desc = _format
                        .Replace("[CONDITIONS]", conditions)
                        .Replace("[EFFECTS]", effects)
                        ;
                }
                description = new AbilityDescription(desc);
                return true;
            }
            description = default;
            return false;
        }
        /// <summary>
        /// Keeps the full label fixed and puts the cost into the [COST] slot of the short label.
        /// For example, a cost of 3 gives &lt;link="Adrenaline"&gt;3&lt;/link&gt;. A proxy that
        /// consumes all adrenaline shows _consumeAllAdrenalineCost there instead of a number.
        /// </summary>
        public override bool TryGetType(Ability ability, out AbilityType type) {
            if (_table.TryGetValue(ability, out SpecialActionProxy proxy)) {
                if (proxy.ConsumeAllAdrenaline) {
                    type = new AbilityType(
                        _fullTypeFormat,
                        _shortTypeFormat.Replace(
                            "[COST]",
                            _consumeAllAdrenalineCost
                        )
                    );
                }
                else {
                    // The cost is computed for the unit currently referenced by _selectedUnit, so
                    // the same ability can show different costs for different selections.
                    int cost = proxy.AdrenalineCost(_selectedUnit.Object, _trackedData);
                    type = new AbilityType(
                        _fullTypeFormat,
                        _shortTypeFormat.Replace(
                            "[COST]",
                            cost.ToCulture()
                        )
                    );
                }
                return true;
            }
            type = default;
            return false;
        }
    }
}
