using System;
using System.Collections.Generic;
using System.Reflection;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.TacticMap.SpecialActions;
using Rentetor.Tools.Tables.Generic;
using Rentetor.MetalSlug.Weapons;
using Rentetor.MetalSlug.Weapons.Descriptions;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class ConditionTests
    {
        static SpecialAction With(params SpecialActionCondition[] conditions)
            => Action(new[] { Distance(1, 3) }, new SpecialActionEffect[0], conditions);

        static WeaponInstance Weapon(WeaponSystem system, int ammo = 0, int ammoPerAttack = 0)
            => new GameObject("Weapon").AddComponent<WeaponInstance>().Set("_system", system).Set("_maxAmmo", ammo).Set("_ammoPerAttack", ammoPerAttack);

        static CharacterInstance Armed(CharacterInstance unit, params WeaponInstance[] weapons) => unit.Set("_weapons", new List<WeaponInstance>(weapons));

        /// <summary>A level's flow that counts the uses of the ability giving each action, and the tables the conditions read.</summary>
        class Level
        {
            public readonly Game game = new Game();
            public readonly Ability ability = Deserializer.Load<Ability>();
            public readonly AbilityUsesCount uses;
            public readonly AbilitySpecialActionsTable table = Deserializer.Load<AbilitySpecialActionsTable>();
            public readonly TacticMapFlowManager flow;

            public Level()
            {
                flow = new GameObject("Flow").AddComponent<TacticMapFlowManager>().Set("_tacticMap", game.Map);
                uses = Deserializer.Load<AbilityUsesCount>(("_flow", flow));
                var record = Deserializer.Load<RecordAbilityUsesSaPostProcessor>(("_abilityUsesCount", uses), ("_abilitySpecialActionsTable", table));
                flow.Set("_specialActionPostProcessors", new List<SpecialActionPostProcessor> { record });
            }

            /// <summary>An action given by the ability, with one condition that reads the tables.</summary>
            public SpecialAction Action<T>(params (string, object)[] fields) where T : SpecialActionCondition
            {
                var condition = Deserializer.Load<T>(("_flow", flow), ("_abilityUsesCountTable", uses), ("_abilitySpecialActionsTable", table));
                foreach (var (field, value) in fields) condition.Set(field, value);
                var action = With(condition);
                table.Set("_entries", new List<AssetTable<Ability, SpecialActionProxy>.Entry> { new AssetTable<Ability, SpecialActionProxy>.Entry { key = ability, value = action } });
                return action;
            }

            /// <summary>The flow's use of the action on one tile: false where the unit may not use it.</summary>
            public bool Use(SpecialActionProxy action, CharacterInstance user, Node target)
            {
                var context = new SAContext(game.Map, user, action);
                if (!action.CanUse(game.Map, user)) return false;
                action.FillRange(context);
                Assert.True(action.TryValidateTarget(context, target));
                PlayerLoop.Run(flow.PerformSpecialAction(context));
                return true;
            }
        }

        [Fact]
        public void CooldownCondition_BlocksTheActionForTurnsAfterItsUse()
        {
            var level = new Level();
            var user = level.game.Unit("Marco", 0, 0);
            var action = level.Action<CooldownCondition>(("_cooldown", 1));

            Assert.True(level.Use(action, user, level.game[1, 0]));
            Assert.False(level.Use(action, user, level.game[1, 0]));
            level.flow.NewTurn();
            Assert.False(action.CanUse(level.game.Map, user));
            level.flow.NewTurn();
            Assert.True(level.Use(action, user, level.game[1, 0]));

            // Another unit has its own count; a unit gone from the map is forgotten.
            var other = level.game.Unit("Tarma", 4, 4);
            Assert.True(level.Use(action, other, level.game[3, 4]));
            level.game.Map.RemoveEntity(user);
            action.CanUse(level.game.Map, other);
            level.game.Map.AddEntity(user);
            Assert.True(action.CanUse(level.game.Map, user));
            Assert.False(action.CanUse(level.game.Map, other));
        }

        [Fact]
        public void LimitedUseCondition_CountsUsesAcrossTurns()
        {
            var level = new Level();
            var user = level.game.Unit("Marco", 0, 0);
            var action = level.Action<LimitedUseCondition>(("_maxUses", 2));

            Assert.True(level.Use(action, user, level.game[1, 0]));
            level.flow.NewTurn();
            Assert.True(level.Use(action, user, level.game[1, 0]));
            level.flow.NewTurn();
            Assert.False(level.Use(action, user, level.game[1, 0]));
            Assert.Equal(2, level.uses.GetAbilityUsedCount(user, level.ability));

            // An action that no ability gives can never be used.
            level.table.Set("_entries", new List<AssetTable<Ability, SpecialActionProxy>.Entry>());
            Assert.False(action.CanUse(level.game.Map, level.game.Unit("Tarma", 4, 4)));
        }

        [Fact]
        public void NotUsedThisTurnCondition_AllowsOneUseATurn()
        {
            var level = new Level();
            var user = level.game.Unit("Marco", 0, 0);
            var action = level.Action<NotUsedThisTurnCondition>();

            Assert.True(level.Use(action, user, level.game[1, 0]));
            Assert.False(level.Use(action, user, level.game[1, 0]));
            level.flow.NewTurn();
            Assert.True(level.Use(action, user, level.game[1, 0]));
        }

        [Fact]
        public void HasTargetCondition_NeedsAUnitOnTheTile()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Rebel", 1, 0, enemy: true);
            var action = With(ScriptableObject.CreateInstance<HasTargetCondition>());

            Assert.NotNull(game.Use(action, user, game[1, 0]));
            Assert.Null(game.Use(action, user, game[0, 1]));
        }

        [Fact]
        public void HasElectricMineCondition_NeedsAMineOnTheMap()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var action = With(ScriptableObject.CreateInstance<HasElectricMineCondition>());

            Assert.Null(game.Use(action, user, game[1, 0]));
            game.Map.SpawnProp(Deserializer.Load<TacticMapFactory>(), game[4, 4]).AddModule<ElectricMine>();
            Assert.NotNull(game.Use(action, user, game[1, 0]));
        }

        [Fact]
        public void TargetIsFreeCondition_RefusesTilesWhereABlockingEntityStands()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var rebel = game.Unit("Rebel", 1, 0, enemy: true);
            var condition = ScriptableObject.CreateInstance<TargetIsFreeCondition>();
            var action = With(condition);

            Assert.NotNull(game.Use(action, user, game[0, 1]));
            Assert.Null(game.Use(action, user, game[1, 0]));

            // Only props block; then the unit's tile is free.
            condition.Set("_blockingEntities", ENodeFreeRequestBlockingEntities.Props);
            Assert.NotNull(game.Use(action, user, game[1, 0]));
            condition.Set("_blockingEntities", ENodeFreeRequestBlockingEntities.All);

            // The excepted unit's tile counts as free, and so may the tile picked last.
            var exception = ScriptableObject.CreateInstance<CharacterInstanceReference>();
            condition.Set("_exception", exception);
            exception.SetObject(rebel);
            Assert.NotNull(game.Use(action, user, game[1, 0]));
            exception.SetObject(null);
            var context = new SAContext(game.Map, user, action);
            context.EnqueueTarget(game[1, 0]);
            Assert.False(condition.CanValidate(context, game[1, 0]));
            condition.Set("_allowPreviousTarget", true);
            Assert.True(condition.CanValidate(context, game[1, 0]));
        }

        [Fact]
        public void UnblockedNodeCondition_RefusesTilesTheUserCannotStandOn()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var rebel = game.Unit("Rebel", 1, 0, enemy: true);
            game.Map.SpawnProp(Deserializer.Load<TacticMapFactory>(), game[0, 1]).AddModule<Obstacle>();
            var condition = Deserializer.Load<UnblockedNodeCondition>(("_pathFactory", Deserializer.Load<PathFactory>()));
            var action = With(condition);

            Assert.NotNull(game.Use(action, user, game[2, 0]));
            Assert.Null(game.Use(action, user, game[1, 0]));
            Assert.Null(game.Use(action, user, game[0, 1]));
            Assert.DoesNotContain(game.Map.Nodes, node => node.Blocked);
            rebel.KillImmediate();
            Assert.NotNull(game.Use(action, user, game[1, 0]));

            // A mine may be laid on a blocked tile.
            action.Set("_type", ESpecialActionType.SPAWN_MINE);
            Assert.NotNull(game.Use(action, user, game[0, 1]));
        }

        [Fact]
        public void MovementCondition_ReadsTheMovementLeftThisTurn()
        {
            var game = new Game();
            var movement = Deserializer.Load<Characteristic>(("_defaultValue", 4), ("_maxValue", 10));
            var user = game.Unit("Marco", 0, 0).Set("_movement", movement);
            var condition = Deserializer.Load<MovementCondition>(("_movement", movement));
            var action = With(condition);
            var type = typeof(MovementCondition).GetNestedType("EConditionType", BindingFlags.NonPublic);
            bool Check(string name)
            {
                condition.Set("_type", Enum.Parse(type, name));
                return game.Use(action, user, game[1, 0]) != null;
            }

            Assert.True(Check("SkippedMovement"));
            Assert.False(Check("HasMoved"));
            Assert.True(Check("HasMovementPointLeft"));
            Assert.False(Check("ConsumedAllMovementPoints"));

            user.SetMovementPoints(1);
            Assert.True(Check("HasMoved"));
            user.SetMovementActionPoints(0);
            Assert.False(Check("SkippedMovement"));
            user.SetMovementPoints(0);
            Assert.True(Check("ConsumedAllMovementPoints"));
            Assert.False(Check("HasMovementPointLeft"));
        }

        /// <summary>An effect that kills the unit on the target tile.</summary>
        class KillEffect : SpecialActionEffect
        {
            public override EffectDescription GetDescription() => null;
            public override System.Collections.IEnumerator Run(SAContext context) { context.characterTarget.KillImmediate(); yield break; }
            public override System.Collections.IEnumerator Clean(SAContext context) { yield break; }
        }

        [Fact]
        public void AllyDiedCondition_NeedsAnAllyDeadForFewTurnsAndAimsAtIt()
        {
            var level = new Level();
            var game = level.game;
            var data = ScriptableObject.CreateInstance<UnitsTrackedData>();
            level.flow.Set("_unitsData", data);
            var user = game.Unit("Marco", 0, 0);
            var ally = game.Unit("Fio", 1, 0);
            var enemy = game.Unit("Rebel", 0, 1, enemy: true);
            var action = With(Deserializer.Load<AllyDiedCondition>(("_flow", level.flow), ("_playerParty", game.Players), ("_unitsData", data), ("_turns", 1)));

            Assert.False(action.CanUse(game.Map, user));
            Assert.True(level.Use(Action(new[] { Distance(1, 1) }, new[] { ScriptableObject.CreateInstance<KillEffect>() }), user, game[1, 0]));
            Assert.Equal(1, data.TurnOfDeath(ally));
            level.flow.NewTurn();
            // The dead ally's tile is valid; an enemy's, even dead, is not.
            enemy.KillImmediate();
            Assert.NotNull(game.Use(action, user, game[1, 0]));
            Assert.Null(game.Use(action, user, game[0, 1]));
            // The dead one itself cannot use it.
            Assert.False(action.CanUse(game.Map, ally));
            level.flow.NewTurn();
            Assert.False(action.CanUse(game.Map, user));
            action.Conditions[0].Set("_turns", 0);
            Assert.True(action.CanUse(game.Map, user));
        }

        [Fact]
        public void HasKillableTarget_NeedsALivingUnitOrABoss()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var rebel = game.Unit("Rebel", 1, 0, enemy: true);
            var boss = new GameObject("Boss").AddComponent<BossInstance>();
            boss.SetNodes(new[] { game[0, 2], game[1, 2] });
            game.Map.AddEntity(boss);
            var action = With(ScriptableObject.CreateInstance<HasKillableTarget>());

            Assert.NotNull(game.Use(action, user, game[1, 0]));
            Assert.NotNull(game.Use(action, user, game[1, 2]));
            Assert.Null(game.Use(action, user, game[0, 1]));
            rebel.KillImmediate();
            Assert.Null(game.Use(action, user, game[1, 0]));
        }

        [Fact]
        public void CanSpawnMineCondition_RefusesBossesObstaclesAndHoles()
        {
            var game = new Game();
            var factory = Deserializer.Load<TacticMapFactory>();
            var user = game.Unit("Eri", 0, 0);
            game.Unit("Rebel", 1, 0, enemy: true);
            game.Map.SpawnProp(factory, game[2, 0]).AddModule<Obstacle>();
            game.Map.SpawnProp(factory, game[0, 1]).AddModule<Hole>();
            var boss = new GameObject("Boss").AddComponent<BossInstance>();
            boss.SetNodes(new[] { game[1, 1] });
            game.Map.AddEntity(boss);
            var action = With(ScriptableObject.CreateInstance<CanSpawnMineCondition>());

            Assert.NotNull(game.Use(action, user, game[0, 2]));
            Assert.NotNull(game.Use(action, user, game[1, 0]));
            Assert.Null(game.Use(action, user, game[2, 0]));
            Assert.Null(game.Use(action, user, game[0, 1]));
            Assert.Null(game.Use(action, user, game[1, 1]));
        }

        [Fact]
        public void BusterWrathReachTargetCondition_AimsAtTheFirstUnitInLine()
        {
            var game = new Game(5, 2);
            var user = game.Unit("Allen", 0, 0);
            game.Unit("Rebel", 3, 0, enemy: true);
            game.Unit("Rebel", 4, 0, enemy: true);
            var step = Deserializer.Load<BusterWrathReachTargetCondition>();
            var action = Action(new[] { step }, new SpecialActionEffect[0]).Set("_range", new Vector2Int(1, 4));

            Assert.Equal(new[] { game[1, 0], game[2, 0], game[3, 0], game[4, 0], game[0, 1] }, game.Range(action, user));
            Assert.NotNull(game.Use(action, user, game[3, 0]));
            Assert.Null(game.Use(action, user, game[4, 0]));
            Assert.Null(game.Use(action, user, game[2, 0]));
            // Nobody in reach along the column.
            Assert.Null(game.Use(action, user, game[0, 1]));

            // A prop in the way ends the charge.
            game.Map.SpawnProp(Deserializer.Load<TacticMapFactory>(), game[1, 0]).AddModule<Obstacle>();
            Assert.Null(game.Use(action, user, game[3, 0]));
        }

        [Fact]
        public void OverheadCanReachTargetCondition_NeedsAPathToTheTile()
        {
            var game = new Game(5, 3);
            var movement = Deserializer.Load<Characteristic>(("_defaultValue", 2), ("_maxValue", 10));
            var user = game.Unit("Marco", 0, 0).Set("_movement", movement);
            var rebel = game.Unit("Rebel", 1, 1, enemy: true);
            var factory = Deserializer.Load<PathFactory>();
            var cache = Deserializer.Load<UnitsRangeCache>(("_pathFactory", factory));
            var flow = new GameObject("Flow").AddComponent<TacticMapFlowManager>().Set("_tacticMap", game.Map).Set("_rangeCache", cache);
            var condition = Deserializer.Load<OverheadCanReachTargetCondition>(("_rangeCache", cache), ("_pathFactory", factory));
            var action = Action(new[] { Distance(1, 6) }, new SpecialActionEffect[0], condition);

            Assert.NotNull(game.Use(action, user, game[2, 0]));
            Assert.Null(game.Use(action, user, game[1, 1]));
            // Past the unit's movement, the tile aimed at needs a fresh path.
            var context = new SAContext(game.Map, user, action) { targetNode = game[4, 2] };
            Assert.True(condition.CanValidate(context, game[4, 2]));
            context.targetNode = game[1, 1];
            Assert.False(condition.CanValidate(context, game[1, 1]));

            // The range is kept until the flow clears it.
            rebel.SetNode(game[2, 0]);
            flow.NewTurn();
            Assert.Null(game.Use(action, user, game[2, 0]));
        }

        [Fact]
        public void WildRideCanReachTargetCondition_RidesThroughAllButObstaclesAndOtherBosses()
        {
            var game = new Game(5, 3);
            var factory = Deserializer.Load<TacticMapFactory>();
            var user = game.Unit("Metal", 0, 0);
            game.Unit("Rebel", 1, 0, enemy: true);
            var rideable = Deserializer.Load<BossSheet>();
            var boss = new GameObject("Boss").AddComponent<BossInstance>().Set("_sheet", Deserializer.Load<BossSheet>());
            boss.SetNodes(new[] { game[0, 1] });
            game.Map.AddEntity(boss);
            var action = With(Deserializer.Load<WildRideCanReachTargetCondition>(("_validBosses", new List<BossSheet> { rideable })));

            Assert.NotNull(game.Use(action, user, game[3, 0]));
            Assert.Null(game.Use(action, user, game[1, 1]));
            Assert.Null(game.Use(action, user, game[0, 2]));
            boss.Set("_sheet", rideable);
            Assert.NotNull(game.Use(action, user, game[0, 2]));

            // An obstacle stops the ride, unless it can be broken.
            var crate = game.Map.SpawnProp(factory, game[2, 0]);
            crate.AddModule<Obstacle>();
            Assert.Null(game.Use(action, user, game[3, 0]));
            crate.AddModule<Destructible>().Set("_elevation", 1);
            Assert.NotNull(game.Use(action, user, game[3, 0]));
            Assert.True(game.Map.TryFindPropModule(game[2, 0], out Destructible destructible));
            Assert.Equal(0, destructible.Elevation);
        }

        [Fact]
        public void UnitSheetCondition_AcceptsOnlyLivingUnitsOfTheSheets()
        {
            var game = new Game();
            var soldier = Deserializer.Load<CharacterSheet>();
            var user = game.Unit("Marco", 0, 0);
            var ally = game.Unit("Rebel", 1, 0, sheet: soldier);
            game.Unit("Other", 2, 0);
            var action = With(Deserializer.Load<UnitSheetCondition>(("_allowed", new List<CharacterSheet> { soldier })));

            Assert.NotNull(game.Use(action, user, game[1, 0]));
            Assert.Null(game.Use(action, user, game[2, 0]));
            Assert.Null(game.Use(action, user, game[3, 0]));
            ally.KillImmediate();
            Assert.Null(game.Use(action, user, game[1, 0]));
        }

        [Fact]
        public void UnitWithSheetCondition_NeedsRequiredUnitsAliveAndNoForbiddenOne()
        {
            var game = new Game();
            var fio = Deserializer.Load<CharacterSheet>();
            var eri = Deserializer.Load<CharacterSheet>();
            var user = game.Unit("Marco", 0, 0);
            var ally = game.Unit("Fio", 1, 1, sheet: fio);
            var required = With(Deserializer.Load<UnitWithSheetCondition>(("_party", game.Players), ("_required", new List<CharacterSheet> { fio }), ("_forbidden", new List<CharacterSheet>())));
            var forbidden = With(Deserializer.Load<UnitWithSheetCondition>(("_party", game.Players), ("_required", new List<CharacterSheet>()), ("_forbidden", new List<CharacterSheet> { eri })));

            Assert.NotNull(game.Use(required, user, game[1, 0]));
            Assert.NotNull(game.Use(forbidden, user, game[1, 0]));
            game.Unit("Eri", 2, 2, sheet: eri);
            Assert.Null(game.Use(forbidden, user, game[1, 0]));
            ally.KillImmediate();
            Assert.Null(game.Use(required, user, game[1, 0]));
        }

        [Fact]
        public void AmmoCondition_NeedsAmmoForEveryAttack()
        {
            var game = new Game();
            var gun = Weapon(Deserializer.Load<WeaponSystem>(), ammo: 7, ammoPerAttack: 2);
            var user = Armed(game.Unit("Marco", 0, 0), gun);
            var action = With(Deserializer.Load<AmmoCondition>(("_attacksCount", 3)));

            Assert.NotNull(game.Use(action, user, game[1, 0]));
            gun.ConsumeAmmo();
            // 5 left: 2 + 2 spent, the third attack fires the last round.
            Assert.True(action.CanUse(game.Map, user));
            gun.ConsumeAmmo();
            Assert.Null(game.Use(action, user, game[1, 0]));

            // A weapon that uses no ammo always passes; no weapon never does.
            Armed(user, Weapon(Deserializer.Load<WeaponSystem>()));
            Assert.True(action.CanUse(game.Map, user));
            Armed(user);
            Assert.False(action.CanUse(game.Map, user));
        }

        [Fact]
        public void WeaponSystemConditions_LookAtEveryUseableWeapon()
        {
            var game = new Game();
            var pistol = Deserializer.Load<WeaponSystem>();
            var shotgun = Deserializer.Load<WeaponSystem>();
            shotgun.name = "Shotgun";
            var descriptor = Deserializer.Load<WeaponSystemDescriptor>(("_format", "[SYSTEM]"));
            var shotguns = new List<WeaponSystem> { shotgun };
            var gun = Weapon(pistol);
            var spare = Weapon(shotgun, ammo: 2, ammoPerAttack: 1);
            var user = Armed(game.Unit("Marco", 0, 0), gun, spare);
            var only = Deserializer.Load<WeaponSystemCondition>(("_validSystems", shotguns), ("_weaponSystemDescriptor", descriptor));
            var not = Deserializer.Load<NotWeaponSystemCondition>(("_forbiddenSystems", shotguns), ("_weaponSystemDescriptor", descriptor));

            Assert.Equal("Unit uses a Shotgun", only.ToString());
            // The shotgun is not in hand but counts.
            Assert.NotNull(game.Use(With(only), user, game[1, 0]));
            Assert.NotNull(game.Use(With(not), user, game[1, 0]));
            Assert.True(only.CanUse(shotgun));
            Assert.False(not.CanUse(shotgun));
            Assert.False(only.CanUse((WeaponSystem)null));

            // A weapon in cooldown, or out of ammo, is not useable.
            spare.SetCooldown(1);
            Assert.Null(game.Use(With(only), user, game[1, 0]));
            spare.SetCooldown(0);
            spare.ConsumeAmmo();
            spare.ConsumeAmmo();
            Assert.False(With(only).CanUse(game.Map, user));
            gun.SetCooldown(2);
            Assert.Null(game.Use(With(not), user, game[1, 0]));
        }
    }
}
