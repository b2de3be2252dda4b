/*
 * Gives modifiers to every unit of a configured party and plays an ability feedback text on each
 * one. Run pools the party's units and a list of feedback routines, adds the modifiers and starts
 * each feedback, then waits for all of them. Mission and Action modifiers are added without
 * charges; the other types use a charge type and _charges charges. Clean removes Action-type
 * modifiers from the party again.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "ModifiersTeamEffect", menuName = "MetalSlug/SpecialActions/Effects/ModifiersTeamEffect")]
    internal class ModifiersTeamEffect : SpecialActionEffect
    {
        [SerializeField]
        EModifiersType _type = EModifiersType.Turn;
        /// <summary>
        /// Charge count for the charge-based types, at least 1.
        /// </summary>
        [Min(1), SerializeField, FormerlySerializedAs("_durationInTurns")]
        int _charges = 1;
        [SerializeField]
        CharacterParty _party;
        /// <summary>
        /// Passed to PoolUnits to limit which party units receive the modifiers in Run.
        /// </summary>
        [SerializeField]
        bool _selectableUnitsOnly;
        [SerializeField]
        string _separator = "\n";
        [SerializeField]
        protected Modifiers _modifiers;
        /// <summary>
        /// Text played on each unit by FeedbackAbility.
        /// </summary>
        [SerializeField]
        string _feedback = "+1 Hit";
        [SerializeField]
        ModifiersDescriptor _descriptor;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_descriptor.GetDescription(_modifiers, _separator).Description);
        }

        public override IEnumerator Run(SAContext context)
        {
            // Both pooled lists are released when the coroutine leaves these using blocks,
            // including when it is stopped early.
            using (Tools.PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                using (_party.PoolUnits(_selectableUnitsOnly, out List<CharacterInstance> targets))
                {
                    foreach (CharacterInstance t in targets)
                    {
                        switch (_type)
                        {
                            case EModifiersType.Mission:
                            case EModifiersType.Action:
                                t.AddModifiers(_modifiers, true);
                                // The feedbacks run at the same time, one per unit, and are
                                // collected so they can be waited on together.
                                CharacterFeedback.FeedbackAbility(_feedback, t, context.ability).StartAndAddRoutine(routines);
                                break;

                            default:
                                // For example, Turn with _charges 3 adds the modifiers with
                                // EndMovement and 3 charges to each unit.
                                t.AddModifiers(_modifiers, GetType(_type), _charges);
                                CharacterFeedback.FeedbackAbility(_feedback, t, context.ability).StartAndAddRoutine(routines);
                                break;
                        }
                    }

                    // The wait is inside the using blocks so the pooled lists stay alive until
                    // every feedback has finished.
                    yield return CoroutineHelper.WaitForRoutines(routines);
                }
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            if (_type == EModifiersType.Action)
            {
                // Removal walks _party.Instances, so it does not use the _selectableUnitsOnly
                // filter that Run applies.
                foreach (CharacterInstance c in _party.Instances)
                {
                    c.AddModifiers(_modifiers, false);
                }
            }
            yield break;
        }

        /// <summary>
        /// Same mapping as in the single-target effect: Turn, Mission and any unlisted type count
        /// down at EndMovement.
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

        bool UseCharge()
        {
            return _type != EModifiersType.Mission && _type != EModifiersType.Action;
        }

        /// <summary>
        /// Mission and Action are valid with any count. Turn, AttackReceived and Attack need
        /// charges above 0. Any other type fails with no message.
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
