using System.Collections.Generic;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class HealWeaponVehicleTests
    {
        static WeaponInstance Weapon(string slot = null, WeaponSystem system = null)
            => new GameObject("Weapon").AddComponent<WeaponInstance>().Set("_slot", slot).Set("_system", system);

        static CharacterInstance Armed(CharacterInstance unit, params WeaponInstance[] weapons) => unit.Set("_weapons", new List<WeaponInstance>(weapons));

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
