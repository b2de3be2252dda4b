/*
 * Applies a configured set of modifiers to the user or to a target character. For a Self target,
 * Prepare can add a preview of the modifiers. Run removes that preview and adds the real ones, and
 * CleanPrepare removes a preview left over. Mission and Action types add the modifiers without
 * charges. The other types add them with a charge type and _charges charges. Clean removes
 * Action-type modifiers again, so they last only for this action.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "ModifiersEffect", menuName = "MetalSlug/SpecialActions/Effects/ModifiersEffect")]
    internal class ModifiersEffect : SpecialActionEffect
    {
        [SerializeField]
        EModifiersType _type = EModifiersType.Turn;
        /// <summary>
        /// Number of charges for the Turn, AttackReceived and Attack types, at least 1. Mission and
        /// Action ignore it.
        /// </summary>
        [Min(1), SerializeField, FormerlySerializedAs("_durationInTurns")]
        int _charges = 1;
        [SerializeField]
        EModifierTarget _target;
        /// <summary>
        /// Text placed between modifier lines in the generated description.
        /// </summary>
        [SerializeField]
        string _separator = "\n";

        /// <summary>
        /// Only has an effect for a Self target, since Prepare returns before the preview for other
        /// targets.
        /// </summary>
        [SerializeField]
        bool _applyForPreview = true;
        [SerializeField]
        protected Modifiers _modifiers;
        [SerializeField]
        ModifiersDescriptor _descriptor;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_descriptor.GetDescription(_modifiers, _separator).Description);
        }

        public override IEnumerator Prepare(SAContext context)
        {
            // Target-mode effects get no preview, because the target may not be known until the
            // action runs.
            if (_target != EModifierTarget.Self || !TryGetTarget(context, out CharacterInstance target))
            {
                return base.Prepare(context);
            }
            if (_applyForPreview)
            {
                target.AddModifiersPreview(_modifiers, true);
            }
            return base.Prepare(context);
        }

        public override IEnumerator Run(SAContext context)
        {
            if (!TryGetTarget(context, out CharacterInstance target))
            {
                yield break;
            }

            if (_target == EModifierTarget.Self)
            {
                // The preview added in Prepare is taken off before the real modifiers go on.
                target.AddModifiersPreview(_modifiers, false);
            }

            // For example, Attack with _charges 2 calls AddModifiers with AttackPerformed and 2.
            // Mission and Action add the modifiers with no charges.
            switch (_type)
            {
                case EModifiersType.Mission:
                case EModifiersType.Action:
                    target.AddModifiers(_modifiers, true);
                    break;
                default:
                    target.AddModifiers(_modifiers, GetType(_type), _charges);
                    break;
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            if (!TryGetTarget(context, out CharacterInstance target))
            {
                return CoroutineHelper.NoWait;
            }

            // Only Action modifiers are removed here. Mission modifiers stay on the target after
            // the action.
            if (_type == EModifiersType.Action)
            {
                target.AddModifiers(_modifiers, false);
            }
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            // For a non-Self target that has run, there is nothing to undo. In every other case,
            // any preview is removed from the resolved target.
            if (_target != EModifierTarget.Self && context.hasBeenRun)
            {
                return base.CleanPrepare(context);
            }

            if (!TryGetTarget(context, out CharacterInstance target))
            {
                return base.CleanPrepare(context);
            }
            target.AddModifiersPreview(_modifiers, false);
            return base.CleanPrepare(context);
        }

        bool TryGetTarget(SAContext context, out CharacterInstance target)
        {
            switch (_target)
            {
                case EModifierTarget.Self:
                    target = context.user;
                    // Self only fails when there is no user.
                    return target != null;
                default:
                // Any other value falls through to Target. A character target set on the context
                // is used first; otherwise the character standing on the target node is used.
                case EModifierTarget.Target:
                    target = context.characterTarget;
                    return target != null || context.tacticMap.TryFindCharacterOnNode(context.targetNode, out target);
            }

        }

        /// <summary>
        /// Maps the modifier type to the event that uses up a charge. Turn, Mission and any
        /// unlisted type count down at EndMovement.
        /// </summary>
        EChargeType GetType(EModifiersType modifiersType)
        {
            switch (modifiersType)
            {
                case EModifiersType.Turn:
                    return EChargeType.EndMovement;
                case EModifiersType.AttackReceived:
                    return EChargeType.AttackReceived;
                case EModifiersType.Attack:
                    return EChargeType.AttackPerformed;
                default:
                case EModifiersType.Mission:
                    return EChargeType.EndMovement;
            }
        }

        /// <summary>
        /// True for the types that use _charges, which are all types except Mission and Action.
        /// </summary>
        bool UseCharge()
        {
            return _type != EModifiersType.Mission && _type != EModifiersType.Action;
        }

        /// <summary>
        /// Mission and Action pass whatever the charge count. The charge-based types set the
        /// message and pass only when charges is above 0, so Turn with 0 fails. An unlisted type
        /// fails without a message.
        /// </summary>
        bool ValidateCharges(int charges, ref string errorMessage)
        {
            switch (_type)
            {
                default:
                    return false;
                case EModifiersType.Mission:
                case EModifiersType.Action:
                    return true;
                case EModifiersType.Turn:
                case EModifiersType.AttackReceived:
                case EModifiersType.Attack:
                    errorMessage = "The charges must be strictly positive.\nUse the Type Mission instead of the legacy -1\nUse the Type Action instead of the legacy 0";
                    return charges > 0;
            }
        }
    }
}
