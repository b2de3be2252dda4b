using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.TacticMap.SpecialActions;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// The level's flow: its map, the turn count, the player's units as they join and leave, and
    /// what runs after a special action (its post processors) and at the level's end (the flow post
    /// processors).
    /// </summary>
    public class TacticMapFlowManager : MonoBehaviour
    {
        [SerializeField] private TacticMapGraph _tacticMap;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private List<SpecialActionPostProcessor> _specialActionPostProcessors = new List<SpecialActionPostProcessor>();
        [SerializeField] private List<FlowPostProcessor> _flowPostProcessors = new List<FlowPostProcessor>();
        /// <summary>Where the turn each unit died on is recorded, and the special actions' cost overrides.</summary>
        [SerializeField] private UnitsTrackedData _unitsData;
        /// <summary>The units' walking ranges, cleared whenever units may have moved.</summary>
        [SerializeField] private UnitsRangeCache _rangeCache;
        /// <summary>The level's references to the unit whose special action is aimed, that action, its context and the interactible context, kept from the pick until the action has run or is cancelled.</summary>
        [SerializeField] private CharacterInstanceReference _selectedUnit;
        [SerializeField] private SpecialActionProxyReference _selectedAction;
        [SerializeField] private SpecialActionContextReference _selectedContext;
        [SerializeField] private InteractibleContextReference _interactibleContext;

        private int _turns = 1;

        public TacticMapGraph TacticMap => _tacticMap;
        public TacticMapCamera Camera => gameObject.GetComponent<TacticMapCamera>() ?? gameObject.AddComponent<TacticMapCamera>();
        /// <summary>The current turn, from 1.</summary>
        public int Turns => _turns;

        /// <summary>A new turn: each living unit of the player's party starts its own turn.</summary>
        public void NewTurn()
        {
            _turns++;
            if (_playerParty != null)
            {
                foreach (var unit in _playerParty.AllInstances.ToArray())
                {
                    if (unit.Alive) CoroutineHelper.Start(unit.NewTurn());
                }
            }
            _tacticMap.ClearSpecialActionsUsedThisTurn();
            if (_rangeCache != null) _rangeCache.Clear();
            using (_tacticMap.PoolPropModules(out List<NanitesCloud> clouds))
            {
                foreach (var cloud in clouds) cloud.NewTurn();
            }
            _tacticMap.CallNewTurn();
        }

        /// <summary>A unit joins the player's party as an assist and stands on the map at its node.</summary>
        public IEnumerator AddPlayerCharacter(CharacterInstance unit)
        {
            unit.SetParty(_playerParty);
            _playerParty.AddAssist(unit);
            _tacticMap.AddCharacter(unit, unit.CurrentNode);
            yield break;
        }

        /// <summary>A unit leaves the player's party and the map.</summary>
        public IEnumerator RemovePlayerCharacter(CharacterInstance unit)
        {
            _playerParty.Remove(unit);
            _tacticMap.RemoveEntity(unit);
            yield break;
        }

        /// <summary>Puts every unit of the player's party that stands on a node back on the map.</summary>
        public IEnumerator ForceSetParty()
        {
            foreach (var unit in _playerParty.AllInstances)
            {
                if (unit.CurrentNode != null) _tacticMap.AddEntity(unit);
            }
            yield break;
        }

        /// <summary>The unit's special action is picked to aim: its context, shared with the level through its references.</summary>
        public SAContext SelectSpecialAction(CharacterInstance unit, SpecialActionProxy action)
        {
            var context = new SAContext(_tacticMap, unit, action);
            Select(unit, action, context);
            return context;
        }

        /// <summary>Sets the level's references to the aimed action, or clears them (null), then announces the change.</summary>
        private void Select(CharacterInstance unit, SpecialActionProxy action, SAContext context)
        {
            if (_selectedUnit != null) _selectedUnit.SetObject(unit);
            if (_selectedAction != null) _selectedAction.SetObject(action);
            if (_selectedContext != null) _selectedContext.SetObject(context);
            if (_interactibleContext != null) _interactibleContext.SetObject(context == null ? null : new InteractibleContext { tacticMap = _tacticMap, user = unit });
            SAContext.RaiseValueChanged();
        }

        /// <summary>Aims a validated action: its area, Prepare and the preview shown until the player confirms or cancels.</summary>
        public IEnumerator PrepareSpecialAction(SAContext context)
        {
            var action = context.selectedSpecialAction;
            action.FillAoe(context);
            yield return action.Prepare(context);
            action.UpdatePreview(context);
        }

        /// <summary>Drops an aimed action: its preview is taken down, the level's references cleared and what Prepare did is undone.</summary>
        public IEnumerator CancelSpecialAction(SAContext context)
        {
            context.selectedSpecialAction.ClearPreview(context);
            Select(null, null, null);
            return context.selectedSpecialAction.CancelPrepare(context);
        }

        /// <summary>
        /// Runs an aimed action once confirmed: its preview is taken down, the user pays its
        /// adrenaline cost and one of its actions, Perform and Cleanup, then what Prepare did is
        /// undone (the effects know it has run), then each post processor in turn. The use is
        /// recorded for the turn only after the post processors; the level's references are then
        /// cleared.
        /// </summary>
        public IEnumerator PerformSpecialAction(SAContext context)
        {
            var action = context.selectedSpecialAction;
            action.ClearPreview(context);
            if (_unitsData != null) _unitsData.PaySpecialActionCost(context.user, action);
            context.user.SetUsed(action);
            yield return action.Perform(context);
            yield return action.Cleanup(context);
            yield return action.CancelPrepare(context);

            foreach (var postProcessor in _specialActionPostProcessors)
            {
                yield return postProcessor.Run(context);
            }

            _tacticMap.RecordSpecialActionUse(context.user);
            Select(null, null, null);
            RecordDeaths();
            if (_rangeCache != null) _rangeCache.Clear();
        }

        /// <summary>Records the current turn for each unit of the map that has died since it was last seen alive.</summary>
        private void RecordDeaths()
        {
            if (_unitsData == null) return;
            foreach (var entity in _tacticMap.Entities)
            {
                if (entity is not CharacterInstance unit) continue;
                // A unit back alive has its death forgotten, so its next one is recorded anew.
                if (unit.Alive) _unitsData.RecordDeath(unit, -1);
                else if (_unitsData.TurnOfDeath(unit) < 0) _unitsData.RecordDeath(unit, _turns);
            }
        }

        /// <summary>At the level's end, each flow post processor in turn.</summary>
        public IEnumerator EndLevel()
        {
            foreach (var postProcessor in _flowPostProcessors)
            {
                yield return postProcessor.Run();
            }
        }
    }
}
