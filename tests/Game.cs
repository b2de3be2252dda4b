using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rentetor.MetalSlug.Tests
{
    /// <summary>
    /// A small tactic map and its two parties, built as the level loader would, and the game's
    /// flow for one special action, ticking the player loop as the engine does.
    /// </summary>
    public class Game
    {
        public readonly TacticMapGraph Map = new GameObject("TacticMap").AddComponent<TacticMapGraph>();
        public readonly CharacterParty Players = Deserializer.Load<CharacterParty>();
        public readonly CharacterParty Enemies = Deserializer.Load<CharacterParty>(("_isEnemy", true));
        public readonly TacticMapFlowManager Flow;
        /// <summary>The level's references that the flow keeps while an action is aimed.</summary>
        public readonly CharacterInstanceReference SelectedUnit = Deserializer.Load<CharacterInstanceReference>();
        public readonly SpecialActionProxyReference SelectedAction = Deserializer.Load<SpecialActionProxyReference>();
        public readonly SpecialActionContextReference SelectedContext = Deserializer.Load<SpecialActionContextReference>();
        public readonly InteractibleContextReference InteractibleContext = Deserializer.Load<InteractibleContextReference>();

        /// <summary>A width x height ground map; altitudes[y][x], when given, raises tiles.</summary>
        public Game(int width = 5, int height = 5, int[][] altitudes = null)
        {
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Map.AddNode(x, y, altitudes?[y][x] ?? 0);
            Flow = new GameObject("Flow").AddComponent<TacticMapFlowManager>().Set("_tacticMap", Map).Set("_playerParty", Players)
                .Set("_selectedUnit", SelectedUnit).Set("_selectedAction", SelectedAction).Set("_selectedContext", SelectedContext).Set("_interactibleContext", InteractibleContext);
        }

        public Node this[int x, int y] => Map.GetNode(x, y);

        /// <summary>A unit of either party on the tile; it may make so many actions a turn.</summary>
        public CharacterInstance Unit(string name, int x, int y, bool enemy = false, int health = 10, CharacterSheet sheet = null, int actions = 1)
        {
            sheet ??= Deserializer.Load<CharacterSheet>(("_displayName", name), ("_maxHealth", health));
            var unit = new GameObject(name).AddComponent<CharacterInstance>().Set("_sheet", sheet).Set("_attackPointsPerTurn", actions);
            unit.SetParty(enemy ? Enemies : Players);
            Map.AddCharacter(unit, this[x, y]);
            return unit;
        }

        /// <summary>
        /// Uses the action as the game's flow does: aims it, then has the flow perform it.
        /// Returns null where the flow stops.
        /// </summary>
        public SAContext Use(SpecialActionProxy action, CharacterInstance user, params Node[] targets)
        {
            var context = Aim(action, user, targets);
            if (context == null) return null;
            PlayerLoop.Run(Flow.PerformSpecialAction(context));
            PlayerLoop.RunUntilIdle();
            return context;
        }

        /// <summary>
        /// Aims the action as the game's flow does: checks that the unit can use it, picks it, picks each
        /// target in turn (refilling the range before each), then has the flow prepare it and show
        /// its preview. Returns null where the flow stops: the unit cannot use the action, or a
        /// target is out of range or refused.
        /// </summary>
        public SAContext Aim(SpecialActionProxy action, CharacterInstance user, params Node[] targets)
        {
            if (!action.CanUse(Map, user)) return null;
            var context = Flow.SelectSpecialAction(user, action);

            foreach (var target in targets)
            {
                action.FillRange(context);
                if (!context.validTargets.Contains(target)) return null;
                if (action.TryValidateTarget(context, target)) break;
            }
            if (!context.validated) return null;

            PlayerLoop.Run(Flow.PrepareSpecialAction(context));
            return context;
        }

        /// <summary>Gives the unit its weapons, the first in hand.</summary>
        internal static CharacterInstance Armed(CharacterInstance unit, params WeaponInstance[] weapons) => unit.Set("_weapons", new List<WeaponInstance>(weapons));

        /// <summary>A private serialized struct or class of an asset, as the engine fills it.</summary>
        internal static object Nested<T>(string type, params (string, object)[] fields)
        {
            var nested = typeof(T).GetNestedType(type, System.Reflection.BindingFlags.NonPublic);
            var value = System.Activator.CreateInstance(nested);
            foreach (var (field, fieldValue) in fields) nested.GetField(field).SetValue(value, fieldValue);
            return value;
        }

        /// <summary>The tiles in range for the action's next target, after the targets already picked.</summary>
        public List<Node> Range(SpecialActionProxy action, CharacterInstance user, params Node[] picked)
        {
            var context = Flow.SelectSpecialAction(user, action);
            foreach (var target in picked)
            {
                action.FillRange(context);
                action.TryValidateTarget(context, target);
            }
            action.FillRange(context);
            return new List<Node>(context.range);
        }
    }
}
