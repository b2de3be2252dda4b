/*
 * Defines a condition that requires a character as the target. The character can come either from
 * the action context or from whatever stands on the chosen node. The action itself is never
 * blocked at turn level.
 */
using Rentetor.Tools;

using UnityEngine.Events;

using UnityEngine;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.TacticMap.Characters;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(HasTargetCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(HasTargetCondition))]
    internal class HasTargetCondition : SpecialActionCondition
    {
        public override string ToString() => "Has target";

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
            // An explicit character target in the context is enough. Otherwise, a character must
            // stand on the node. The found character is discarded, and its alive state is not
            // checked here.
            return context.characterTarget != null || context.tacticMap.TryFindCharacterOnNode(target, out _);
        }
    }
}
