/*
 * Defines a condition that allows placing an electric mine on any node that is free or that holds
 * nothing from a short list of excluded occupants. The condition never blocks the action at turn
 * level. All of its filtering happens per target node in CanValidate.
 */
using UnityEngine.Events;

using UnityEngine;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(CanSpawnMineCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(CanSpawnMineCondition))]
    internal class CanSpawnMineCondition : SpecialActionCondition
    {
        public override string ToString() => "Can spawn Electric Mine on target";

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
            if (target == null)
            {
                return false;
            }

            // A free node is accepted right away, before any prop or boss lookups are made.
            if (context.tacticMap.IsNodeFree(target))
            {
                return true;
            }

            // Nodes that hold a boss module, an obstacle, a hole or a land mine are rejected. Any
            // other kind of occupant still allows the mine to be placed.
            if (context.tacticMap.TryFindBossModuleOnNode(target, out _)
                || context.tacticMap.HasPropModule<Obstacle>(target)
                || context.tacticMap.HasPropModule<Hole>(target)
                || context.tacticMap.HasPropModule<LandMine>(target))
            {
                return false;
            }

            return true;
        }
    }
}
