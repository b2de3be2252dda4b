/*
 * Defines a condition that accepts a target node only when the tactic map reports a killable
 * entity on it. The action itself is never blocked at turn level.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(HasKillableTarget), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(HasKillableTarget))]
    internal class HasKillableTarget : SpecialActionCondition
    {
        public override string ToString() => "Has killable target";

        public override ConditionDescription GetDescription()
        {
            return new ConditionDescription() { description = ToString() };
        }

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            return true;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            // Whether a target counts as killable is decided entirely by the map's
            // HasKillableEntity. This condition adds no checks of its own.
            return context.tacticMap.HasKillableEntity(target);
        }
    }
}
