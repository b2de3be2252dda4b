/*
 * Declares the contract for special-action conditions: a description, a use check against the
 * action, map and unit, and a per-target check that DistanceTargetting.CanValidate calls for each
 * condition.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions
{
    public class ConditionDescription
    {
        public string description;
        public override string ToString() => description;
    }

    public abstract class SpecialActionCondition : RentetorScriptableObject
    {
        public abstract ConditionDescription GetDescription();
        public abstract bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit);
        public abstract bool CanValidate(SAContext context, Node target);
    }
}
