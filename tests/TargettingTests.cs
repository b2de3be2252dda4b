/*
 * Tests for each targetting step type and for the map's node-freeness check. Each test places
 * units, props or extra nodes on a Game map and loads a step with chosen serialized fields. Act
 * wraps the step in an action whose range defaults to 1..3. The tests then compare the tiles in
 * range (game.Range), the tiles actually selectable after earlier picks (Valid), and whether a use
 * on a valid pick succeeds. Many tests change a step field with Set and query again; this works
 * because Valid and Range start from a fresh selection on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;
using Xunit;

namespace Rentetor.MetalSlug.Tests
{
    public class TargettingTests
    {
        /// <summary>
        /// Spawns the props used by the mine, hole and obstacle tests; xUnit builds a new class
        /// instance, and so a new factory, for each test.
        /// </summary>
        readonly TacticMapFactory _factory = Deserializer.Load<TacticMapFactory>();

        /// <summary>
        /// Unlike the helper in the other test class, this one sets the action's _range, which
        /// steps with _useActionRange read instead of their own.
        /// </summary>
        static SpecialAction Act(Vector2Int range, params SpecialActionTargetting[] steps)
            => Deserializer.Load<SpecialAction>(("_range", range), ("_targettings", steps.ToList()),
                ("_conditions", new List<SpecialActionCondition>()), ("_effects", new List<SpecialActionEffect>()));

        /// <summary>
        /// The default action range is 1..3.
        /// </summary>
        static SpecialAction Act(params SpecialActionTargetting[] steps) => Act(new Vector2Int(1, 3), steps);

        /// <summary>The tiles the next step may validate, after the targets already picked.</summary>
        static List<Node> Valid(Game game, SpecialActionProxy action, CharacterInstance user, params Node[] picked)
        {
            // A fresh selection on each call, so one query never sees targets queued by an earlier
            // one.
            var context = game.Flow.SelectSpecialAction(user, action);
            foreach (var target in picked)
            {
                // Each pick is validated against a range freshly filled for the current step; the
                // result of the validation is ignored.
                action.FillRange(context);
                action.TryValidateTarget(context, target);
            }
            // Fills the range of the step after the picks and copies its valid targets.
            action.FillRange(context);
            return new List<Node>(context.validTargets);
        }

        /// <summary>
        /// Compares the tiles by their strings in sorted order, so neither order nor object
        /// identity matters.
        /// </summary>
        static void Same(IEnumerable<Node> expected, IEnumerable<Node> actual)
            => Assert.Equal(expected.Select(n => n.ToString()).OrderBy(n => n), actual.Select(n => n.ToString()).OrderBy(n => n));

        [Fact]
        public void UnitTargetting_TakesUnitsOfItsPartyInRangeWithoutExcludedAbilities()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var shield = Deserializer.Load<Ability>();
            var enemy = game.Unit("Raider", 1, 0, enemy: true);
            game.Unit("Shielded", 0, 2, enemy: true).Sheet.Set("_abilities", new List<Ability> { shield });
            game.Unit("Far", 3, 0, enemy: true);
            game.Unit("Fio", 0, 1);
            var dead = game.Unit("Dead", 1, 1, enemy: true);
            dead.KillImmediate();
            // The step covers 1..2 tiles from the user, counts only units of the enemy party,
            // drops units holding the shield ability, and at first admits selectable units only.
            var step = Deserializer.Load<UnitTargetting>(("_range", new Vector2Int(1, 2)), ("_party", game.Enemies),
                ("_excludedAbilities", new List<Ability> { shield }), ("_selectableOnly", true));
            var action = Act(step);

            // The range holds tiles by distance alone: the shielded unit's tile (0, 2) is in it,
            // while the user's own tile (distance 0) and (3, 0) are not.
            var range = game.Range(action, user);
            Assert.Contains(game[0, 2], range);
            Assert.DoesNotContain(game[3, 0], range);
            Assert.DoesNotContain(game[0, 0], range);
            // Only the raider survives as a target: the shielded unit is excluded, Fio is not in
            // the enemy party, and the dead unit is not selectable.
            Same(new[] { game[1, 0] }, Valid(game, action, user));
            // Using the action records the unit on the picked tile as characterTarget.
            Assert.Equal(enemy, game.Use(action, user, game[1, 0]).characterTarget);

            step.Set("_selectableOnly", false);
            // Once non-selectable units are allowed, the dead unit's tile (1, 1) becomes valid.
            Same(new[] { game[1, 0], game[1, 1] }, Valid(game, action, user));
        }

        [Fact]
        public void InvalidTargets_RefusesListedTypesAbilitiesStatusesSheetsAndTiles()
        {
            var game = new Game();
            var user = game.Unit("Marco", 2, 2);
            var ability = Deserializer.Load<Ability>();
            var status = Deserializer.Load<Status>();
            var zombie = Deserializer.Load<CharacterSheet>(("_maxHealth", 5));
            var water = Deserializer.Load<MsTile>();
            game.Unit("Plain", 1, 2);
            game.Unit("Gifted", 3, 2).Sheet.Set("_abilities", new List<Ability> { ability });
            game.Unit("Stunned", 2, 1).AddStatus(status, 2);
            game.Unit("Zombie", 2, 3, sheet: zombie);
            game[1, 1].Tile = water;
            game.Unit("Swimmer", 1, 1);
            // Every unit around the user at (2, 2) except Plain matches one list: Gifted by
            // ability, Stunned by status, Zombie by sheet, Swimmer by its water tile.
            var invalid = Deserializer.Load<InvalidTargets>(("_targetTypes", new List<ETargetType> { ETargetType.BOSS }),
                ("_abilities", new List<Ability> { ability }), ("_statuses", new List<Status> { status }),
                ("_sheets", new List<CharacterSheet> { zombie }), ("_tiles", new List<MsTile> { water }));
            var action = Act(Deserializer.Load<UnitTargetting>(("_range", new Vector2Int(1, 2)), ("_invalidTargets", invalid)));

            // Listing BOSS as a type refuses none of these units, so Plain is left.
            Same(new[] { game[1, 2] }, Valid(game, action, user));

            invalid.Set("_targetTypes", new List<ETargetType> { ETargetType.CHARACTER });
            // Listing CHARACTER as a type refuses every unit, so nothing stays valid.
            Assert.Empty(Valid(game, action, user));
        }

        [Fact]
        public void UbiquitousTargetting_TakesAnyTileButABossOnlyAtItsBase()
        {
            var game = new Game(3, 1);
            var user = game.Unit("Marco", 0, 0);
            // An extended node past the 3x1 map, and another at column 2 that the boss occupies
            // together with its base tile (2, 0).
            var bridge = game.Map.ExtendGraph.AddNode(new Node(3, 0));
            var head = game.Map.ExtendGraph.AddNode(new Node(2, 0, 0, 1));
            var boss = new GameObject("Boss").AddComponent<BossInstance>().Set("_sheet", Deserializer.Load<BossSheet>());
            boss.SetNodes(new[] { game[2, 0], head });
            game.Map.AddEntity(boss);
            var step = Deserializer.Load<UbiquitousTargetting>(("_allowBoss", true));
            var action = Act(step);

            // Every base tile is valid, including the user's own tile and the boss's base, while
            // the extended nodes are left out.
            Same(new[] { game[0, 0], game[1, 0], game[2, 0] }, Valid(game, action, user));
            Assert.NotNull(game.Use(action, user, game[2, 0]));

            step.Set("_allowExtendedNodes", true);
            Assert.Contains(bridge, game.Range(action, user));
            // Extended nodes now count, but the boss's upper node stays out while bosses are
            // allowed.
            Assert.DoesNotContain(head, game.Range(action, user));
            step.Set("_allowBoss", false);
            // With bosses disallowed, the boss's upper node becomes a plain candidate.
            Assert.Contains(head, game.Range(action, user));
        }

        [Fact]
        public void EnemyOrBossTargetting_TakesEnemiesAndBossesWithAFreeNeighbour()
        {
            var game = new Game(6, 1);
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Boxed", 1, 0, enemy: true);
            game.Unit("Fio", 2, 0);
            game.Unit("Raider", 3, 0, enemy: true);
            var boss = new GameObject("Boss").AddComponent<BossInstance>();
            boss.SetNodes(new[] { game[5, 0] });
            game.Map.AddEntity(boss);
            // Enemies only, measured by the action range of 1..4 set just below.
            var step = Deserializer.Load<EnemyOrBossTargetting>(("_enemyParty", game.Enemies), ("_useActionRange", true));
            var action = Act(new Vector2Int(1, 4), step);

            // The boss at (5, 0) is 5 away and beyond 1..4; Fio is not an enemy.
            Same(new[] { game[1, 0], game[3, 0] }, Valid(game, action, user));
            Assert.NotNull(game.Use(action, user, game[3, 0]));

            step.Set("_requiresFreeNeighbour", true).Set("_useActionRange", false);
            // Boxed at (1, 0) has the user and Fio on either side and drops out; the raider and
            // the boss both have (4, 0) free, and the boss is reached without the action range.
            Same(new[] { game[3, 0], game[5, 0] }, Valid(game, action, user));
        }

        [Fact]
        public void PlayerTeamTargetting_TakesSelectableAlliesInRange()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var heavy = Deserializer.Load<Ability>();
            game.Unit("Fio", 1, 0);
            game.Unit("Dead", 2, 0).KillImmediate();
            game.Unit("Heavy", 0, 2).Sheet.Set("_abilities", new List<Ability> { heavy });
            game.Unit("Raider", 1, 1, enemy: true);
            game.Unit("Far", 4, 0);
            var assist = game.Unit("Alice", 0, 1);
            game.Players.AddAssist(assist);
            // Counts player units only, selectable and within the action range of 1..3, and
            // excludes assists and units holding the heavy ability.
            var step = Deserializer.Load<PlayerTeamTargetting>(("_playerParty", game.Players), ("_selectableUnitsOnly", true),
                ("_useActionRange", true), ("_allowAssists", false), ("_excludeUnitsWithAbilities", new List<Ability> { heavy }));
            var action = Act(step);

            // Only Fio qualifies: Dead is not selectable, Heavy has the ability, the raider is an
            // enemy, Far is 4 away, Alice is an assist, and the user stands at distance 0.
            Same(new[] { game[1, 0] }, Valid(game, action, user));
            Assert.NotNull(game.Use(action, user, game[1, 0]));

            step.Set("_allowAssists", true).Set("_selectableUnitsOnly", false).Set("_useActionRange", false);
            // With the three limits lifted, the user, Fio, Dead, Alice and Far come in; Heavy and
            // the raider stay out.
            Same(new[] { game[0, 0], game[1, 0], game[2, 0], game[0, 1], game[4, 0] }, Valid(game, action, user));
        }

        [Fact]
        public void GlintTargetting_TakesTheLivingAfterImages()
        {
            var game = new Game();
            var user = game.Unit("Glint", 0, 0);
            var image = Deserializer.Load<CharacterSheet>();
            game.Unit("Image", 3, 3, sheet: image);
            game.Unit("Faded", 1, 0, sheet: image).KillImmediate();
            game.Unit("Image of a foe", 2, 0, enemy: true, sheet: image);
            var action = Act(Deserializer.Load<GlintTargetting>(("_playerParty", game.Players), ("_afterImageSheet", image)));

            // Only the living player image at (3, 3) counts; it is six steps away, beyond the
            // action's 1..3, so distance does not limit this step. The dead image and the enemy's
            // image are left out.
            Same(new[] { game[3, 3] }, game.Range(action, user));
            Assert.NotNull(game.Use(action, user, game[3, 3]));
        }

        [Fact]
        public void TeleportTargetting_SwapsTwoUnitsInRangeButNotRumiDriversOrTheForbidden()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var trader = Deserializer.Load<CharacterSheet>();
            var heavy = Deserializer.Load<Ability>();
            game.Unit("Fio", 1, 0);
            game.Unit("Ben", 0, 2);
            game.Unit("Trader", 0, 1, sheet: trader);
            game.Unit("Heavy", 1, 1).Sheet.Set("_abilities", new List<Ability> { heavy });
            game.Unit("Driver", 2, 0).EnterVehicle(new GameObject("Slug").AddComponent<VehicleInstance>());
            game.Unit("Far", 3, 0);
            var step = Deserializer.Load<TeleportTargetting>(("_rumi", trader), ("_forbiddenAbilities", new List<Ability> { heavy }));
            // The same step is used twice, once for each unit in the swap.
            var action = Act(new Vector2Int(1, 2), step, step);

            // Fio and Ben qualify; the trader has the excluded sheet, Heavy has the forbidden
            // ability, the driver is in a vehicle, and Far is 3 away.
            Same(new[] { game[1, 0], game[0, 2] }, Valid(game, action, user));
            // Once Fio is picked, Ben is the only partner left.
            Same(new[] { game[0, 2] }, Valid(game, action, user, game[1, 0]));
            Assert.NotNull(game.Use(action, user, game[1, 0], game[0, 2]));
        }

        [Fact]
        public void WormholeTargetting_GoesFromAnElectricMineToAFreeTile()
        {
            var game = new Game(4, 3);
            var user = game.Unit("Marco", 0, 0);
            game.Map.SpawnProp(_factory, game[1, 0]).AddModule<ElectricMine>();
            game.Map.SpawnProp(_factory, game[2, 0]).AddModule<LandMine>();
            game.Unit("Fio", 0, 1);
            var entry = Deserializer.Load<WormholeTargetting>(("_firstTarget", true));
            var exit = Deserializer.Load<WormholeTargetting>(("_blockingEntities", ENodeFreeRequestBlockingEntities.Characters));
            var action = Act(new Vector2Int(1, 2), entry, exit);

            // The entry step accepts only the electric mine's tile, not the land mine's.
            Same(new[] { game[1, 0] }, Valid(game, action, user));
            // Fio's tile (0, 1) is refused for the exit while characters block.
            Same(new[] { game[1, 1], game[0, 2] }, Valid(game, action, user, game[1, 0]));
            Assert.NotNull(game.Use(action, user, game[1, 0], game[0, 2]));

            exit.Set("_blockingEntities", ENodeFreeRequestBlockingEntities.None);
            // With no blocking kinds, Fio's tile becomes a valid exit.
            Assert.Contains(game[0, 1], Valid(game, action, user, game[1, 0]));
        }

        [Fact]
        public void MagneticRiftTargetting_TakesFreeTilesAroundThePlayersElectricMines()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var raider = game.Unit("Raider", 4, 4, enemy: true);
            game.Map.SpawnProp(_factory, game[2, 2]).AddModule<ElectricMine>().SetOwner(user);
            game.Map.SpawnProp(_factory, game[4, 3]).AddModule<ElectricMine>().SetOwner(raider);
            game.Map.SpawnProp(_factory, game[1, 2]).AddModule<Hole>();
            game[3, 2].Tile = Deserializer.Load<MsTile>(("_isHole", true));
            game.Unit("Fio", 2, 3);
            var action = Act(Deserializer.Load<MagneticRiftTargetting>(("_aoeComputer", Deserializer.Load<AoeComputer>())));

            // The range is the user's own mine tile and its four neighbours; the raider's mine at
            // (4, 3) adds nothing.
            Same(new[] { game[2, 2], game[1, 2], game[3, 2], game[2, 1], game[2, 3] }, game.Range(action, user));
            // A mine does not stand in the way: its own tile stays free.
            Same(new[] { game[2, 1], game[2, 2] }, Valid(game, action, user));
            Assert.NotNull(game.Use(action, user, game[2, 1]));
        }

        [Fact]
        public void ArgentineBackbreakerTargetting_TakesAnAdjacentUnitWithAFreeTileBehindTheUser()
        {
            var game = new Game(3, 3);
            var user = game.Unit("Marco", 1, 1);
            game.Unit("Raider", 1, 2, enemy: true);
            game.Unit("Blocked", 2, 1, enemy: true);
            game.Unit("Fio", 0, 1);
            game.Unit("Diagonal", 2, 2, enemy: true);
            var action = Act(ScriptableObject.CreateInstance<ArgentineBackbreakerTargetting>());

            // Only the raider qualifies: Blocked and Fio each have the tile opposite them across
            // the user occupied by the other, and Diagonal is not adjacent.
            Same(new[] { game[1, 2] }, game.Range(action, user));
            var context = game.Use(action, user, game[1, 2]);
            Assert.True(ArgentineBackbreakerTargetting.TryGetDestination(game[1, 2], context, out var destination));
            // The destination is the tile on the far side of the user from the target: (1, 2)
            // mirrored through (1, 1) gives (1, 0).
            Assert.Equal(game[1, 0], destination);
        }

        [Fact]
        public void ExtraCoinTargetting_MeasuresFromTheReferencedUnit()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var coin = game.Unit("Coin", 4, 4);
            var reference = ScriptableObject.CreateInstance<CharacterInstanceReference>();
            var action = Act(Deserializer.Load<ExtraCoinTargetting>(("_range", new Vector2Int(1, 1)), ("_target", reference),
                ("_conditions", new List<SpecialActionCondition>())));

            reference.SetObject(coin);
            // Measured from the coin at (4, 4): its two neighbours that lie on the map.
            Same(new[] { game[3, 4], game[4, 3] }, game.Range(action, user));
            Assert.NotNull(game.Use(action, user, game[4, 3]));
            reference.SetObject(null);
            // With no unit referenced, the range is measured from the user at (0, 0).
            Same(new[] { game[1, 0], game[0, 1] }, game.Range(action, user));
        }

        [Fact]
        public void IsNodeFree_CountsOnlyTheBlockingKindsAndLivingUnits()
        {
            var game = new Game(3, 1);
            game.Unit("Dead", 0, 0).KillImmediate();
            game.Unit("Fio", 1, 0);
            game.Map.SpawnProp(_factory, game[2, 0]).AddModule<Obstacle>();

            // A dead unit does not occupy its tile.
            Assert.True(game.Map.IsNodeFree(game[0, 0]));
            Assert.False(game.Map.IsNodeFree(game[1, 0]));
            // Asking for props only ignores the living unit on (1, 0).
            Assert.True(game.Map.IsNodeFree(game[1, 0], ENodeFreeRequestBlockingEntities.Props));
            Assert.False(game.Map.IsNodeFree(game[2, 0], ENodeFreeRequestBlockingEntities.Props));
            // An obstacle prop does not block when only characters and bosses are asked for.
            Assert.True(game.Map.IsNodeFree(game[2, 0], ENodeFreeRequestBlockingEntities.Characters | ENodeFreeRequestBlockingEntities.Bosses));
        }
    }
}
