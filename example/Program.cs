/*
 * Sets up a 5x5 grid, two parties and three units, and assembles one special action from
 * deserialized assets. It then checks that the first unit can use the action, selects it, fills
 * its range and validates a chosen tile before running the action's prepare and perform steps.
 * Unit states are printed before and after. The exit code is 0 on success and 1 when the action or
 * the target is refused.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.Example
{
    /// <summary>
    /// Plays the engine's part: builds a small tactic map with two parties, loads the assets of one
    /// modular special action, and runs it through SpecialActionProxy as the game's flow does,
    /// ticking the player loop. Prints the map before and after.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var map = new GameObject("TacticMap").AddComponent<TacticMapGraph>();
            // Nodes are added for x and y from 0 to 4, so valid coordinates run 0 to 4 on both
            // axes.
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    map.AddNode(x, y);

            var players = Deserializer.Load<CharacterParty>();
            // Both parties are the same type; only the _isEnemy field, set true here, tells the
            // enemies apart.
            var enemies = Deserializer.Load<CharacterParty>(("_isEnemy", true));
            var flow = new GameObject("Flow").AddComponent<TacticMapFlowManager>().Set("_tacticMap", map).Set("_playerParty", players);
            var units = new List<CharacterInstance>
            {
                Spawn(map, "Marco", players, 10, map.GetNode(1, 1)),
                Spawn(map, "Raider", enemies, 6, map.GetNode(1, 4)),
                Spawn(map, "Archer", enemies, 4, map.GetNode(3, 1)),
            };

            // The action: one unit at distance 1 to 3 in a straight line; face it, then shoot it
            // for the damage characteristic's value.
            var damage = Deserializer.Load<Characteristic>(("_defaultValue", 4));
            // The one damage characteristic, default 4, is passed to both the attack factory and
            // the attack manager, and the area pattern holds only the zero offset.
            var shot = Deserializer.Load<OrientedAttackEffect>(
                ("_attackFactory", Deserializer.Load<AttackFactory>(("_damage", damage), ("_aoeComputer", Deserializer.Load<AoeComputer>()),
                    ("_aoe", Deserializer.Load<AoEPatron>(("_nodes", new List<Vector2Int> { Vector2Int.zero }))),
                    ("_overrideAoeNodes", Deserializer.Load<NodeListValue>()))),
                ("_attackManager", Deserializer.Load<AttackManager>(("_damage", damage))),
                ("_attackPostProcess", Deserializer.Load<AttackPostProcess>()));
            // The only action-level condition is HasTargetCondition; the distance targetting
            // carries its own empty condition list.
            var action = Deserializer.Load<SpecialAction>(
                ("_targettings", new List<SpecialActionTargetting>
                {
                    Deserializer.Load<DistanceTargetting>(("_range", new Vector2Int(1, 3)), ("_crossShape", true),
                        ("_conditions", new List<SpecialActionCondition>())),
                }),
                ("_conditions", new List<SpecialActionCondition> { ScriptableObject.CreateInstance<HasTargetCondition>() }),
                ("_effects", new List<SpecialActionEffect> { ScriptableObject.CreateInstance<SetDirectionEffect>(), shot }));

            var user = units[0];
            // Marco stands on (1,1) and the Raider on (1,4), three tiles apart along y in one
            // line, the far end of the 1 to 3 range.
            var target = units[1].CurrentNode;
            Print("before", units);

            if (!action.CanUse(map, user))
            {
                Console.WriteLine($"{user} cannot use the action.");
                return 1;
            }

            var context = flow.SelectSpecialAction(user, action);
            action.FillRange(context);
            Console.WriteLine($"{user} aims at {target}: {context.validTargets.Count} valid tiles in range.");
            // The Contains check short-circuits, so TryValidateTarget is asked only about tiles
            // that FillRange placed in validTargets.
            if (!context.validTargets.Contains(target) || !action.TryValidateTarget(context, target))
            {
                Console.WriteLine($"{target} is refused.");
                return 1;
            }

            // Each step goes through the player loop in order, prepare before perform, and the
            // loop is ticked until idle before the units are printed again.
            PlayerLoop.Run(flow.PrepareSpecialAction(context));
            PlayerLoop.Run(flow.PerformSpecialAction(context));
            PlayerLoop.RunUntilIdle();

            Print("after", units);
            return 0;
        }

        static CharacterInstance Spawn(TacticMapGraph map, string name, CharacterParty party, int health, Node node)
        {
            var sheet = Deserializer.Load<CharacterSheet>(("_displayName", name), ("_maxHealth", health));
            // The party is set before AddCharacter places the unit on its node.
            var unit = new GameObject(name).AddComponent<CharacterInstance>().Set("_sheet", sheet);
            unit.SetParty(party);
            map.AddCharacter(unit, node);
            return unit;
        }

        static void Print(string when, List<CharacterInstance> units)
        {
            Console.WriteLine($"-- {when}");
            foreach (var unit in units)
            {
                // Columns are left-aligned to widths 14, 8 and 6, and "(dead)" is appended only
                // when Alive is false.
                Console.WriteLine($"{unit,-14} tile {unit.CurrentNode,-8} facing {unit.CurrentDirection,-6} health {unit.HP}/{unit.MaxHP}{(unit.Alive ? "" : " (dead)")}");
            }
        }
    }
}
