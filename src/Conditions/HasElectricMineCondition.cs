/*
 * Defines a condition that makes an action usable only while at least one electric mine prop
 * exists anywhere on the tactic map. Any target node is accepted. Unlike the other conditions, it
 * has no asset menu entry.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    internal class HasElectricMineCondition : SpecialActionCondition
    {
        public override string ToString() => "Has Electric Mine";

        public override ConditionDescription GetDescription()
        {
            return new ConditionDescription() { description = ToString() };
        }

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            // This counts every mine on the map, not only mines placed by the acting unit.
            return tacticMap.CountPropModules<ElectricMine>() > 0;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            return true;
        }
    }
}
