/*
 * Defines a condition that gates an action on how the unit has used its movement this turn. One
 * serialized mode picks among four tests. Three of them compare the unit's remaining movement
 * points with zero or with the unit's value for a configured movement characteristic. The fourth
 * defers to the unit's own CanMove. ToString gives a matching description for each mode, and
 * target validation is not restricted.
 */
using System;

using Rentetor.MetalSlug.Characteristics;

using UnityEngine;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;

using UnityEngine.Events;
using Rentetor.MetalSlug.SpecialActions;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(MovementCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(MovementCondition))]
    internal class MovementCondition : SpecialActionCondition
    {
        /// <summary>
        /// This characteristic is read only by the HasMoved mode, where it acts as the unit's full
        /// movement allowance for the turn.
        /// </summary>
        [SerializeField] Characteristic _movement = null;
        [SerializeField] EConditionType _type = EConditionType.SkippedMovement;

        public override string ToString()
        {
            switch (_type)
            {
                case EConditionType.ConsumedAllMovementPoints:
                    return "Unit has consumed all its movement points";
                case EConditionType.HasMoved:
                    return "Unit has moved during this turn";
                case EConditionType.HasMovementPointLeft:
                    return "Unit has movement points left";
                case EConditionType.SkippedMovement:
                    return "Unit has not moved during this turn";
                default:
                    // An unknown mode gives a placeholder label here, while CanUse throws for the
                    // same case.
                    return "NO MOVEMENT CONDITION";
            }
        }

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            switch (_type)
            {
                case EConditionType.SkippedMovement:
                    // Whether the unit has not moved yet is decided by CanMove, not by comparing
                    // movement points.
                    return unit.CanMove();
                case EConditionType.HasMoved:
                    // The unit counts as having moved when its remaining points are below its
                    // characteristic value. For example, with 4 in the characteristic and 2 points
                    // left, the check passes. With 4 points left, it fails.
                    return unit.GetCharacterValue(_movement) > unit.MovementPoints;
                case EConditionType.HasMovementPointLeft:
                    return unit.MovementPoints > 0;
                case EConditionType.ConsumedAllMovementPoints:
                    return unit.MovementPoints == 0;
                default:
                    throw new NotImplementedException();
            }
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            return true;
        }

        /// <summary>
        /// Unity stores serialized enum fields by their numeric value, so reordering these members
        /// would change the mode that existing assets select.
        /// </summary>
        [Serializable]
        private enum EConditionType
        {
            SkippedMovement,
            HasMoved,
            ConsumedAllMovementPoints,
            HasMovementPointLeft
        }
    }
}
