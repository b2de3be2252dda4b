/*
 * Tests for special action conditions. Each test builds an action gated by the condition under
 * test, places units, props or bosses on a small board, and asks the game to use the action on
 * chosen tiles. Can treats a non-null result from game.Use as success, so any refusal reads as
 * false, whether it comes from the condition, the target rule or spent actions. Counted wires the
 * flow's use recording, one shared AbilitySpecialActionsTable and the condition to the same
 * counters, so conditions about past uses see every use the test makes. Users mostly get spare
 * actions, so that a refusal points at the condition.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.TacticMap.SpecialActions;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;
using static UnityEngine.Deserializer;
using Entry = Rentetor.Tools.Tables.Generic.AssetTable<Rentetor.MetalSlug.Abilities.Ability, Rentetor.MetalSlug.TacticMap.SpecialActionProxy>.Entry;

namespace Rentetor.MetalSlug.Tests
{
    public class ConditionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts on its own Game made
        /// from 5 and 3; the tiles used reach game[4, 2].
        /// </summary>
        readonly Game game = new Game(5, 3);

        /// <summary>
        /// The action has a Distance(1, 4) target rule and no effects, so whether it can be used
        /// rests only on the given conditions and the aimed tile.
        /// </summary>
        static SpecialAction With(params SpecialActionCondition[] conditions) => Action(new[] { Distance(1, 4) }, new SpecialActionEffect[0], conditions);

        /// <summary>
        /// game.Use returns null when the use is refused, so true means the action went through.
        /// </summary>
        bool Can(SpecialActionProxy action, CharacterInstance user, int x, int y) => game.Use(action, user, game[x, y]) != null;

        /// <summary>
        /// Sets private fields on a fresh WeaponInstance; left at their defaults, max ammo and ammo
        /// per attack are both zero.
        /// </summary>
        static WeaponInstance Weapon(WeaponSystem system, int ammo = 0, int perAttack = 0)
            => new GameObject("Weapon").AddComponent<WeaponInstance>().Set("_system", system).Set("_maxAmmo", ammo).Set("_ammoPerAttack", perAttack);

        /// <summary>
        /// Puts a boss, whose sheet may be null, on one node and registers it with the map so
        /// conditions that scan entities find it.
        /// </summary>
        BossInstance Boss(BossSheet sheet, int x, int y)
        {
            var boss = new GameObject("Boss").AddComponent<BossInstance>().Set("_sheet", sheet);
            boss.SetNodes(new[] { game[x, y] });
            game.Map.AddEntity(boss);
            return boss;
        }

        /// <summary>
        /// Spawns a bare prop; callers add the module (Obstacle, Hole, ElectricMine and so on) that
        /// gives it meaning.
        /// </summary>
        Prop Prop(int x, int y) => game.Map.SpawnProp(Load<TacticMapFactory>(), game[x, y]);

        /// <summary>An ability's action whose condition reads the uses the flow records.</summary>
        SpecialAction Counted<T>(string field, int value) where T : SpecialActionCondition
        {
            // The post-processor that records uses and the condition that reads them share one
            // AbilityUsesCount and one table; with separate instances the condition would never
            // see a use.
            var uses = Load<AbilityUsesCount>(("_flow", game.Flow));
            var table = Load<AbilitySpecialActionsTable>();
            // Replaces the flow's whole post-processor list, so only the use recording runs after
            // each action.
            game.Flow.Set("_specialActionPostProcessors", new List<SpecialActionPostProcessor> { Load<RecordAbilityUsesSaPostProcessor>(("_abilityUsesCount", uses), ("_abilitySpecialActionsTable", table)) });
            var condition = Load<T>(("_flow", game.Flow), ("_abilityUsesCountTable", uses), ("_abilitySpecialActionsTable", table));
            // A null field keeps the condition's defaults, as NotUsedThisTurnCondition needs.
            if (field != null) condition.Set(field, value);
            var action = With(condition);
            // The table maps a loaded Ability to this action and can be filled only once the
            // action exists; the recorder and the condition hold this same table, so both see the
            // entry.
            table.Set("_entries", new List<Entry> { new Entry { key = Load<Ability>(), value = action } });
            return action;
        }

        /// <summary>
        /// Aims one tile to the right of the user, inside Distance(1, 4); from (0, 0) that is (1,
        /// 0).
        /// </summary>
        bool Use(SpecialActionProxy action, CharacterInstance user) => Can(action, user, user.CurrentNode.x + 1, user.CurrentNode.y);

        [Fact]
        public void CooldownCondition_BlocksTurnsAfterAUse()
        {
            // Two actions, so the second refusal below comes from the cooldown and not from an
            // empty action budget.
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var action = Counted<CooldownCondition>("_cooldown", 1);

            Assert.True(Use(action, user));
            Assert.False(Use(action, user));
            // With _cooldown 1 the turn after the use is still blocked: used on turn t, refused on
            // t and t + 1, allowed on t + 2.
            game.Flow.NewTurn();
            Assert.False(Use(action, user));
            game.Flow.NewTurn();
            Assert.True(Use(action, user));

            // Uses are kept per unit: Ben, who never used it, passes, and once Marco leaves and
            // rejoins the map he passes again in the same turn he last used it.
            game.Map.RemoveEntity(user);
            Assert.True(Use(action, game.Unit("Ben", 0, 2)));
            game.Map.AddEntity(user);
            Assert.True(Use(action, user));
        }

        [Fact]
        public void LimitedUseCondition_CountsEveryTurn()
        {
            var user = game.Unit("Marco", 0, 0);
            // Uses count across turns: with _maxUses 2, one use on each of two turns leaves none
            // for the third.
            var action = Counted<LimitedUseCondition>("_maxUses", 2);

            Assert.True(Use(action, user));
            game.Flow.NewTurn();
            Assert.True(Use(action, user));
            game.Flow.NewTurn();
            Assert.False(Use(action, user));
            // An empty table maps no ability to the action, and the test expects even Fio, a fresh
            // unit, to be refused then.
            action.Conditions[0].Set("_abilitySpecialActionsTable", Load<AbilitySpecialActionsTable>());
            Assert.False(action.CanUse(game.Map, game.Unit("Fio", 0, 1)));
        }

        [Fact]
        public void NotUsedThisTurnCondition_AllowsOneUseATurn()
        {
            var user = game.Unit("Marco", 0, 0, actions: 2);
            // Two actions, so the refusal on the second try comes from the condition.
            var action = Counted<NotUsedThisTurnCondition>(null, 0);

            Assert.True(Use(action, user));
            Assert.False(Use(action, user));
            game.Flow.NewTurn();
            Assert.True(Use(action, user));
        }

        [Fact]
        public void AllyDiedCondition_AimsAtAnAllyDeadLately()
        {
            // The flow records deaths into this data, and the condition reads the same instance.
            var data = Load<UnitsTrackedData>();
            game.Flow.Set("_unitsData", data);
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var ally = game.Unit("Fio", 1, 0);
            // An enemy death, which the condition must not count.
            game.Unit("Raider", 0, 1, enemy: true).KillImmediate();
            var action = With(Load<AllyDiedCondition>(("_flow", game.Flow), ("_playerParty", game.Players), ("_unitsData", data), ("_turns", 1)));

            Assert.False(action.CanUse(game.Map, user));
            ally.KillImmediate();
            // A condition-free action spends one of Marco's two actions before the new turn.
            Assert.True(Use(With(), user));
            game.Flow.NewTurn();
            // With _turns 1, an ally killed on turn t makes the action usable on t + 1 when it is
            // aimed at the tile where the ally lies; the enemy's tile is refused, and the dead
            // ally cannot use it.
            Assert.True(Can(action, user, 1, 0));
            Assert.False(Can(action, user, 0, 1));
            Assert.False(action.CanUse(game.Map, ally));
            game.Flow.NewTurn();
            // Two turns after the death the window has passed.
            Assert.False(action.CanUse(game.Map, user));
        }

        [Fact]
        public void HasTargetConditions_NeedAUnitOrABoss()
        {
            var user = game.Unit("Marco", 0, 0, actions: 4);
            var raider = game.Unit("Raider", 1, 0, enemy: true);
            Boss(null, 0, 2);
            var target = With(Load<HasTargetCondition>());
            var killable = With(Load<HasKillableTarget>());

            // HasTargetCondition needs a unit on the tile, so (1, 0) passes and the empty (0, 1)
            // does not; HasKillableTarget also accepts the boss with its null sheet.
            Assert.True(Can(target, user, 1, 0));
            Assert.False(Can(target, user, 0, 1));
            Assert.True(Can(killable, user, 0, 2));
            // The dead raider still counts as a target, but no longer as a killable one.
            raider.KillImmediate();
            Assert.True(Can(target, user, 1, 0));
            Assert.False(Can(killable, user, 1, 0));
        }

        [Fact]
        public void TargetIsFreeCondition_RefusesTilesWhereSomethingStands()
        {
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var raider = game.Unit("Raider", 1, 0, enemy: true);
            // While this exception reference holds nothing, any standing unit blocks its tile.
            var exception = Load<CharacterInstanceReference>();
            var action = With(Load<TargetIsFreeCondition>(("_exception", exception)));

            Assert.True(Can(action, user, 0, 1));
            Assert.False(Can(action, user, 1, 0));
            // Pointing the exception at the raider makes its tile count as free.
            exception.SetObject(raider);
            Assert.True(Can(action, user, 1, 0));
        }

        [Fact]
        public void UnblockedNodeCondition_RefusesBlockedTiles()
        {
            var user = game.Unit("Marco", 0, 0, actions: 3);
            var raider = game.Unit("Raider", 1, 0, enemy: true);
            // An Obstacle prop at (0, 1) and the raider at (1, 0) block their tiles; the empty (2,
            // 0) passes.
            Prop(0, 1).AddModule<Obstacle>();
            var action = With(Load<UnblockedNodeCondition>(("_pathFactory", Load<PathFactory>())));

            Assert.True(Can(action, user, 2, 0));
            Assert.False(Can(action, user, 1, 0));
            Assert.False(Can(action, user, 0, 1));
            // A dead raider no longer blocks its tile.
            raider.KillImmediate();
            Assert.True(Can(action, user, 1, 0));
            // With the action's type set to SPAWN_MINE, the test expects the obstacle tile to be
            // accepted.
            action.Set("_type", ESpecialActionType.SPAWN_MINE);
            Assert.True(Can(action, user, 0, 1));
        }

        [Fact]
        public void MovementCondition_ReadsTheMovementLeft()
        {
            var movement = Load<Characteristic>(("_defaultValue", 4));
            var user = game.Unit("Marco", 0, 0, actions: 5).Set("_movement", movement);
            var condition = Load<MovementCondition>(("_movement", movement));
            // EConditionType is a private nested enum, so its values are set by name through
            // reflection.
            var type = typeof(MovementCondition).GetNestedType("EConditionType", System.Reflection.BindingFlags.NonPublic);
            // Each check rewrites _type on the one shared condition and wraps it in a new action
            // aimed at (1, 0); the four checks that pass fit within the five actions.
            bool Check(string name) => Can(With(condition.Set("_type", Enum.Parse(type, name))), user, 1, 0);

            // A fresh unit with 4 of 4 points has skipped movement and has points left, but has
            // not moved or used all of its points.
            Assert.True(Check("SkippedMovement") && Check("HasMovementPointLeft"));
            Assert.False(Check("HasMoved") || Check("ConsumedAllMovementPoints"));
            // Dropping from 4 points to 1 counts as having moved.
            user.SetMovementPoints(1);
            Assert.True(Check("HasMoved"));
            // With no movement action points left, the unit no longer counts as having skipped
            // movement.
            user.SetMovementActionPoints(0);
            Assert.False(Check("SkippedMovement"));
            // At 0 points all movement is consumed and none is left.
            user.SetMovementPoints(0);
            Assert.True(Check("ConsumedAllMovementPoints") && !Check("HasMovementPointLeft"));
        }

        [Fact]
        public void MineConditions_NeedAMineAndRefuseBossesAndProps()
        {
            var user = game.Unit("Ann", 0, 0, actions: 3);
            game.Unit("Raider", 1, 0, enemy: true);
            // The Obstacle at (2, 0), the Hole at (0, 1) and the boss at (1, 1) are the tiles a
            // mine must refuse.
            Prop(2, 0).AddModule<Obstacle>();
            Prop(0, 1).AddModule<Hole>();
            Boss(null, 1, 1);
            var action = With(Load<CanSpawnMineCondition>());
            var hasMine = With(Load<HasElectricMineCondition>());

            // A mine may go on the empty (0, 2) and on the tile where the raider stands.
            Assert.True(Can(action, user, 0, 2) && Can(action, user, 1, 0));
            Assert.False(Can(action, user, 2, 0) || Can(action, user, 0, 1) || Can(action, user, 1, 1));
            Assert.False(Can(hasMine, user, 1, 0));
            // The test expects a mine anywhere on the map, here at (4, 2) far from the aimed (1,
            // 0), to satisfy HasElectricMineCondition.
            Prop(4, 2).AddModule<ElectricMine>();
            Assert.True(Can(hasMine, user, 1, 0));
        }

        [Fact]
        public void BusterWrathReachTarget_AimsAtTheFirstInLine()
        {
            var user = game.Unit("Brute", 0, 0, actions: 2);
            game.Unit("Raider", 3, 0, enemy: true);
            game.Unit("Raider", 4, 0, enemy: true);
            // Here the condition is the action's target rule, with _range set to 1..4.
            var action = Action(new[] { Load<BusterWrathReachTargetCondition>() }, new SpecialActionEffect[0]).Set("_range", new Vector2Int(1, 4));

            // Along the row, the first raider at (3, 0) is the only valid target: the raider
            // behind it, the empty (2, 0), the off-row (0, 2) and the diagonal (1, 1) are all
            // refused.
            Assert.True(Can(action, user, 3, 0));
            Assert.False(Can(action, user, 4, 0) || Can(action, user, 2, 0) || Can(action, user, 0, 2) || Can(action, user, 1, 1));
            // An obstacle between the user and the raider takes the target away.
            Prop(1, 0).AddModule<Obstacle>();
            Assert.False(Can(action, user, 3, 0));
        }

        [Fact]
        public void OverheadCanReachTargetCondition_NeedsAPathToTheTile()
        {
            // Two movement points put (2, 0) within reach.
            var user = game.Unit("Marco", 0, 0, actions: 2).Set("_movement", Load<Characteristic>(("_defaultValue", 2)));
            var raider = game.Unit("Raider", 1, 1, enemy: true);
            var factory = Load<PathFactory>();
            // The flow and the condition share one range cache and one path factory.
            var cache = Load<UnitsRangeCache>(("_pathFactory", factory));
            game.Flow.Set("_rangeCache", cache);
            var condition = Load<OverheadCanReachTargetCondition>(("_rangeCache", cache), ("_pathFactory", factory));
            var action = With(condition);

            Assert.True(Can(action, user, 2, 0));
            // (1, 1) is where the raider stands.
            Assert.False(Can(action, user, 1, 1));
            var context = game.Flow.SelectSpecialAction(user, action);
            context.targetNode = game[4, 2];
            Assert.True(condition.CanValidate(context, game[4, 2]));
            // The tile judged is the one given, not the one aimed.
            Assert.False(condition.CanValidate(context, game[1, 1]));
            // After the raider moves onto (2, 0) and a new turn starts, that tile is refused.
            raider.SetNode(game[2, 0]);
            game.Flow.NewTurn();
            Assert.False(Can(action, user, 2, 0));
        }

        [Fact]
        public void WildRideCanReachTargetCondition_StopsAtObstaclesAndOtherBosses()
        {
            var user = game.Unit("Rider", 0, 0, actions: 3);
            game.Unit("Raider", 1, 0, enemy: true);
            // Only bosses with this sheet may be ridden; the boss at (0, 1) gets a different
            // sheet.
            var rideable = Load<BossSheet>();
            var boss = Boss(Load<BossSheet>(), 0, 1);
            var action = With(Load<WildRideCanReachTargetCondition>(("_validBosses", new List<BossSheet> { rideable })));

            // The raider at (1, 0) does not stop the ride to (3, 0), but the unrideable boss at
            // (0, 1) blocks (1, 1) and (0, 2).
            Assert.True(Can(action, user, 3, 0));
            Assert.False(Can(action, user, 1, 1) || Can(action, user, 0, 2));
            boss.Set("_sheet", rideable);
            Assert.True(Can(action, user, 0, 2));

            // An obstacle prop at (2, 0) stops the ride to (3, 0) until it is also made
            // destructible.
            var crate = Prop(2, 0);
            crate.AddModule<Obstacle>();
            Assert.False(Can(action, user, 3, 0));
            crate.AddModule<Destructible>();
            Assert.True(Can(action, user, 3, 0));
        }

        [Fact]
        public void UnitSheetConditions_ReadLivingUnits()
        {
            var fio = Load<CharacterSheet>();
            var ann = Load<CharacterSheet>();
            var user = game.Unit("Marco", 0, 0, actions: 4);
            var ally = game.Unit("Fio", 1, 0, sheet: fio);
            game.Unit("Other", 2, 0);
            // UnitSheetCondition checks the sheet of the unit on the target tile;
            // UnitWithSheetCondition checks the party, needing a living Fio and no living Ann.
            var target = With(Load<UnitSheetCondition>(("_allowed", new List<CharacterSheet> { fio })));
            var party = With(Load<UnitWithSheetCondition>(("_party", game.Players), ("_required", new List<CharacterSheet> { fio }), ("_forbidden", new List<CharacterSheet> { ann })));

            // The party condition ignores the tile, so the empty (0, 1) passes; the unit at (2, 0)
            // has another sheet.
            Assert.True(Can(target, user, 1, 0) && Can(party, user, 0, 1));
            Assert.False(Can(target, user, 2, 0));
            // A living Ann makes the party condition fail until she dies.
            var other = game.Unit("Ann", 2, 2, sheet: ann);
            Assert.False(Can(party, user, 0, 1));
            other.KillImmediate();
            Assert.True(Can(party, user, 0, 1));
            // With Fio dead, both conditions fail.
            ally.KillImmediate();
            Assert.False(Can(target, user, 1, 0) || Can(party, user, 0, 1));
        }

        [Fact]
        public void AmmoCondition_NeedsAmmoForEveryAttack()
        {
            // Six ammo at two per attack covers exactly the three attacks the condition asks for.
            var gun = Weapon(Load<WeaponSystem>(), ammo: 6, perAttack: 2);
            var user = Game.Armed(game.Unit("Marco", 0, 0, actions: 3), gun);
            var action = With(Load<AmmoCondition>(("_attacksCount", 3)));

            Assert.True(Can(action, user, 1, 0));
            // One attack leaves 4 ammo, short of the 6 that three attacks need.
            gun.ConsumeAmmo();
            Assert.False(Can(action, user, 1, 0));
            // The test expects a weapon with zero max ammo and zero ammo per attack to pass.
            Game.Armed(user, Weapon(Load<WeaponSystem>()));
            Assert.True(Can(action, user, 1, 0));
            // With no weapon at all the condition fails.
            Game.Armed(user);
            Assert.False(Can(action, user, 1, 0));
        }

        [Fact]
        public void WeaponSystemConditions_ReadUseableWeapons()
        {
            var shotguns = new List<WeaponSystem> { Load<WeaponSystem>() };
            var gun = Weapon(Load<WeaponSystem>());
            // The spare is the only shotgun and holds one ammo at one per attack.
            var spare = Weapon(shotguns[0], ammo: 1, perAttack: 1);
            var user = Game.Armed(game.Unit("Marco", 0, 0, actions: 3), gun, spare);
            var only = With(Load<WeaponSystemCondition>(("_validSystems", shotguns)));
            var not = With(Load<NotWeaponSystemCondition>(("_forbiddenSystems", shotguns)));

            // WeaponSystemCondition needs a usable weapon of a listed system, and
            // NotWeaponSystemCondition a usable weapon of any other system; the spare meets the
            // first and the gun meets the second.
            Assert.True(Can(only, user, 1, 0) && Can(not, user, 1, 0));
            // A cooldown makes the spare unusable, and so does spending its one ammo.
            spare.SetCooldown(1);
            Assert.False(Can(only, user, 1, 0));
            spare.SetCooldown(0);
            spare.ConsumeAmmo();
            Assert.False(Can(only, user, 1, 0));
            // With the gun on cooldown, no usable non-shotgun weapon remains.
            gun.SetCooldown(2);
            Assert.False(Can(not, user, 1, 0));
        }
    }
}
