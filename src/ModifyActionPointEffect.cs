/*
 * Changes the movement or attack action points of the user or of a target character. Run finds the
 * character, reads the chosen point value, passes it through _modifier and writes the result back
 * with the matching setter. The description text can include the modifier through a placeholder.
 * Clean does nothing, so the change stays after the action.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "ModifyActionPointEffect", menuName = "MetalSlug/SpecialActions/Effects/ModifyActionPointEffect")]
    internal class ModifyActionPointEffect : SpecialActionEffect
    {
        /// <summary>
        /// A nested enum, private to this class. Inside this class it hides any type of the same
        /// name declared elsewhere.
        /// </summary>
        enum EModifierTarget
        {
            Self,
            Target,
        }

        enum EActionPointsType
        {
            Movement,
            Attack,
        }

        [SerializeField]
        EModifierTarget _target;
        [SerializeField]
        EActionPointsType _type;
        [SerializeField]
        ModifierImplementation _modifier;
        [SerializeField, ContextualizedText]
        private string _description;

        public override EffectDescription GetDescription()
        {
            // Every [MODIFIER] in the text is replaced with the modifier's string form. Text with
            // no placeholder is returned unchanged.
            return new EffectDescription(_description.Replace("[MODIFIER]", _modifier.ToString()));
        }

        public override IEnumerator Run(SAContext context)
        {
            if (!TryGetTarget(context, _target, out CharacterInstance target))
            {
                yield break;
            }

            switch (_type)
            {
                case EActionPointsType.Movement:
                    int moveActionPoints = target.MovementActionPoints;
                    // The result is written back as is.
                    moveActionPoints = _modifier.GetModifiedValue(moveActionPoints);
                    target.SetMovementActionPoints(moveActionPoints);
                    break;
                case EActionPointsType.Attack:
                    // Attack points follow the same read, modify and write steps as movement
                    // points.
                    int attackActionPoints = target.AttackPoints;
                    attackActionPoints = _modifier.GetModifiedValue(attackActionPoints);
                    target.SetAttackPoints(attackActionPoints);
                    break;
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            yield break;
        }

        bool TryGetTarget(SAContext context, EModifierTarget modTarget, out CharacterInstance target)
        {
            switch (modTarget)
            {
                // Self always succeeds, even when the user is null.
                case EModifierTarget.Self:
                    target = context.user;
                    return true;
                case EModifierTarget.Target:
                    target = context.characterTarget;
                    // A character target set on the context is used first; otherwise the character
                    // on the target node is used.
                    return target != null || context.tacticMap.TryFindCharacterOnNode(context.targetNode, out target);
                default:
                    // Only reached by an enum value outside the two declared ones, and it makes
                    // Run do nothing.
                    target = null;
                    return false;
            }
        }
    }
}
