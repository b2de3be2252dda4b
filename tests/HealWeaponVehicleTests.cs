using System;
using System.Collections.Generic;
using System.Reflection;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Heal;
using Rentetor.MetalSlug.Vehicles;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Characteristics.ModifierImplementation;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class HealWeaponVehicleTests
    {
        static WeaponInstance Weapon(string slot = null, WeaponSystem system = null)
            => new GameObject("Weapon").AddComponent<WeaponInstance>().Set("_slot", slot).Set("_system", system);

        static CharacterInstance Armed(CharacterInstance unit, params WeaponInstance[] weapons) => unit.Set("_weapons", new List<WeaponInstance>(weapons));

        static ModifierImplementation Modifier(EModifierOperation operation, int value) => new ModifierImplementation(null, operation, value);

        static ReviveEffect Revive(Game game, UnitsTrackedData data, string source, ModifierImplementation modifier = null, int fixedHealth = 5, bool revertDeath = false)
        {
            var sourceType = typeof(ReviveEffect).GetNestedType("EReviveHealthSource", BindingFlags.NonPublic);
            return Deserializer.Load<ReviveEffect>(("_healManager", Deserializer.Load<HealManager>()), ("_reviveHealthSource", Enum.Parse(sourceType, source)),
                ("_modifier", modifier), ("_fixedHealth", fixedHealth), ("_playerParty", game.Players), ("_revertDeath", revertDeath),
                ("_flow", game.Flow), ("_unitsData", data), ("_description", "Revive"));
        }

        [Fact]
        public void HealTeam_HealsEveryPlayerUnit_UpToItsMaximum()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var hurt = game.Unit("Eri", 2, 0);
            var scratched = game.Unit("Tarma", 0, 2);
            var enemy = game.Unit("Rebel", 4, 4, enemy: true);
            hurt.SetHP(3);
            scratched.SetHP(8);
            enemy.SetHP(3);
            var effect = Deserializer.Load<HealTeamEffect>(("_playerParty", game.Players), ("_toHeal", 5), ("_healManager", Deserializer.Load<HealManager>()), ("_healFx", new FxHandle()));

            Assert.NotNull(game.Use(Action(new[] { Distance(0, 0) }, new[] { effect }), user, game[0, 0]));

            Assert.Equal(8, hurt.HP);
            Assert.Equal(10, scratched.HP);
            Assert.Equal(10, user.HP);
            Assert.Equal(3, enemy.HP);
            Assert.Equal(Color.white, hurt.View.Renderer.color);
        }

        [Fact]
        public void Revive_BringsTheDeadAllyBackWithTheFixedHealth()
        {
            var game = new Game();
            var data = Deserializer.Load<UnitsTrackedData>();
            var user = game.Unit("Marco", 0, 0);
            var ally = game.Unit("Eri", 2, 0);
            ally.KillImmediate();
            data.RecordDeath(ally, game.Flow.Turns);

            Assert.NotNull(game.Use(Action(new[] { Distance(1, 2) }, new[] { Revive(game, data, "FixedAmount", fixedHealth: 4) }), user, game[2, 0]));

            Assert.True(ally.Alive);
            Assert.Equal(4, ally.HP);
            Assert.Equal(10, user.HP);
            Assert.Contains(ally, game.Map.Entities);
        }

        [Fact]
        public void Revive_TakingTheUsersHealth_TheUserPaysTheHealUnlessAtOneHealth()
        {
            var game = new Game();
            var data = Deserializer.Load<UnitsTrackedData>();
            var user = game.Unit("Marco", 0, 0);
            var ally = game.Unit("Eri", 2, 0);
            var other = game.Unit("Tarma", 0, 2);
            ally.KillImmediate();
            other.KillImmediate();
            var action = Action(new[] { Distance(1, 2) }, new[] { Revive(game, data, "TakeUserHealth", Modifier(EModifierOperation.Multiply, 50)) });

            game.Use(action, user, game[2, 0]);
            Assert.Equal(5, ally.HP);
            Assert.Equal(5, user.HP);

            // At 1 HP the user heals at least 1 and pays nothing.
            user.SetHP(1);
            game.Use(action, user, game[0, 2]);
            Assert.Equal(1, other.HP);
            Assert.Equal(1, user.HP);
        }

        [Fact]
        public void RepairVehicle_RaisesTheArmorByTheModifiersGain_UpToItsMaximum()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var slug = new GameObject("Slug").AddComponent<VehicleInstance>();
            slug.Init(Deserializer.Load<VehicleSheet>(("_maxArmor", 20)));
            slug.SetNode(game[1, 0]);
            game.Map.AddEntity(slug);
            slug.SetArmor(8);
            RepairVehicleEffect Repair(ModifierImplementation modifier)
                => Deserializer.Load<RepairVehicleEffect>(("_healManager", Deserializer.Load<HealManager>()), ("_modifier", modifier), ("_description", "Repair"));

            game.Use(Action(new[] { Distance(1, 1) }, new[] { Repair(Modifier(EModifierOperation.Add, 5)) }), user, game[1, 0]);
            Assert.Equal(13, slug.CurrentArmor);

            game.Use(Action(new[] { Distance(1, 1) }, new[] { Repair(Modifier(EModifierOperation.Multiply, 300)) }), user, game[1, 0]);
            Assert.Equal(20, slug.CurrentArmor);
        }

        [Fact]
        public void DeactivateWeapon_TakesTheWeaponOnTheSlotOffTheUser()
        {
            var game = new Game();
            var gun = Weapon("main");
            var lent = Weapon("assist");
            var user = Armed(game.Unit("Marco", 0, 0), gun, lent);
            var effect = Deserializer.Load<DeactivateWeaponEffect>(("_weaponToGiveToAssist", "assist"));

            Assert.NotNull(game.Use(Action(new[] { Distance(1, 1) }, new[] { effect }), user, game[1, 0]));

            Assert.False(user.TryGetWeaponOnSlot("assist", out _));
            Assert.True(user.TryGetWeaponOnSlot("main", out var kept));
            Assert.Same(gun, kept);
        }
    }
}
