/*
 * Applies a fixed set of modifiers to the acting user, but only when the character or vehicle
 * standing on the target node has the configured ability. Run adds the modifiers and Clean removes
 * them under the same check, so the two act as a pair. The description fills its placeholders with
 * the modifiers, joined by the separator, and with the formatted ability name.
 */
using SyvoTro.Merge;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "AbilityModifiersEffect", menuName = "MetalSlug/SpecialActions/Effects/" + nameof(AbilityModifiersEffect))]
    class AbilityModifiersEffect : SpecialActionEffect
    {
        //SERIALIZABLE/PUBLIC FIELDS
        [SerializeField] Ability _ability;

        [SerializeField] protected SFormat _abilityFormat = new(true, nameof(Ability));
        [SerializeField] protected Modifiers _modifiers;
        [SerializeField] Formatter _formatter;
        [SerializeField] ModifiersDescriptor _descriptor;

        [SerializeField] string _separator = " and ";
        [SerializeField, ContextualizedText] string _description = "[MODIFIERS] on [ABILITY]";
        //METHODS

        #region INTERFACE
        public override EffectDescription GetDescription() => new(_description
            .Replace("[MODIFIERS]", _descriptor.GetDescription(_modifiers, _separator).Description)
            .Replace("[ABILITY]", _formatter.Format(_ability, _abilityFormat)));

        public override IEnumerator Run(SAContext context)
        {
            // The ability is checked on whatever stands on the target node, while the modifiers go
            // to context.user, not to that target.
            if (!TargetHasAbility(_ability, context))
                yield break;
            context.user.AddModifiers(_modifiers, true);
        }

        public override IEnumerator Clean(SAContext context)
        {
            if (!TargetHasAbility(_ability, context))
                yield break;
            // Passing false reverses what Run added; the check is repeated so modifiers are only
            // removed where Run would have added them, as long as the same target still stands on
            // the node.
            context.user.AddModifiers(_modifiers, false);
        }
        #endregion INTERFACE

        /// <summary>
        /// A character is looked for before a vehicle, so a character on the node decides the
        /// answer; an empty node gives false.
        /// </summary>
        bool TargetHasAbility(Ability ability, SAContext context)
        {
            if (context.tacticMap.TryFindCharacterOnNode(context.targetNode, out CharacterInstance targetUnit))
                return targetUnit.HasAbility(ability);

            if (context.tacticMap.TryFindVehicleOnNode(context.targetNode, out VehicleInstance targetVehicle))
                return targetVehicle.Sheet.Abilities.GetAbilities.Contains(ability);

            return false;
        }
    }
}
