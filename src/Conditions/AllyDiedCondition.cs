/*
 * Defines a special-action condition that holds when a member of the player party other than the
 * acting unit has died within a set number of recent turns. CanUse gates the action for the whole
 * turn. It compares the flow manager's current turn count with the death turn recorded in the
 * tracked-unit data for each dead party member. CanValidate accepts a target only if it is a dead
 * member of that party.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.Move;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(AllyDiedCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(AllyDiedCondition))]
    internal class AllyDiedCondition : SpecialActionCondition
    {
        [SerializeField] TacticMapFlowManager _flow = null;
        [SerializeField] CharacterParty _playerParty = null;
        [SerializeField] UnitsTrackedData _unitsData = null;

        /// <summary>
        /// The [TURNCOUNT] token is replaced with _turns in ToString, so this text is shown with
        /// the configured count filled in.
        /// </summary>
        [SerializeField, ContextualizedText] string _description = "An allied unit died during the last [TURNCOUNT] turns.";
        [SerializeField] int _turns = 1;

        public override string ToString() => _description.Replace("[TURNCOUNT]", _turns.ToCulture());

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            // A window of zero or less turns the check off, so the action is always usable.
            if (_turns <= 0 )
            {
                return true;
            }

            int currentTurn = _flow.Turns;

            foreach (CharacterInstance characterInstance in _playerParty.AllInstances)
            {
                // The acting unit itself and living members are skipped, so only other dead allies
                // can satisfy the condition.
                if (characterInstance == unit || characterInstance.Alive)
                {
                    continue;
                }
                int turn = _unitsData.TurnOfDeath(characterInstance);
                // A negative death turn is ignored. With current turn 5 and _turns 1, a death on
                // turn 4 passes because 5 - 4 = 1, while a death on turn 3 fails because 5 - 3 =
                // 2.
                if (turn >= 0 && currentTurn - turn <= _turns)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            CharacterInstance characterInstance;

            // An explicit character target in the context takes priority. If there is none, the
            // character standing on the target node is used, and the result is null when the node
            // is empty.
            if (context.characterTarget != null)
            {
                characterInstance = context.characterTarget;
            }
            else
            {
                context.tacticMap.TryFindCharacterOnNode(target, out characterInstance);
            }

            return characterInstance != null && _playerParty.AllInstances.Contains(characterInstance) && !characterInstance.Alive;
        }
    }

}
