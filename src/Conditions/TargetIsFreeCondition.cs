/*
 * Defines a condition that requires the target node to be free of a configurable set of blocking
 * entities. Two opt-in exceptions allow a target anyway: the node where a referenced character
 * stands, and the node queued just before in the current context. The action itself is never
 * blocked at turn level.
 */
using Rentetor.Tools;
using Rentetor.Tools.References;
using System;

using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;

using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(TargetIsFreeCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(TargetIsFreeCondition))]
    internal class TargetIsFreeCondition : SpecialActionCondition
    {
        /// <summary>
        /// The ~0 default sets every flag, so all blocking entity kinds count unless some are
        /// cleared on the asset.
        /// </summary>
        [SerializeField] ENodeFreeRequestBlockingEntities _blockingEntities = (ENodeFreeRequestBlockingEntities)~0;
        [SerializeField] CharacterInstanceReference _exception = null;
        /// <summary>
        /// When set, picking the same node that was queued last in the context is allowed even if
        /// that node is occupied.
        /// </summary>
        [SerializeField] bool _allowPreviousTarget = false;

        public override string ToString() => "Target Is Free";

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            return true;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            if (target == null)
            {
                return false;
            }

            // Both the reference and the character it points to must be present. When the
            // referenced character stands on the target, that node is treated as free no matter
            // what else is there.
            if (_exception.IsNotNull() && _exception.Object.IsNotNull() && _exception.Object.CurrentNode == target)
            {
                return true;
            }

            if (_allowPreviousTarget && target == context.LastQueued)
            {
                return true;
            }

            // The free-node check runs only after both exceptions have failed, and it considers
            // only the entity kinds selected in _blockingEntities.
            return context.tacticMap.IsNodeFree(target, _blockingEntities);
        }
    }
}
