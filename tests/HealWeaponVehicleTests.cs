/*
 * Tests heal, revive, repair, weapon-lending, weapon-removal and vehicle-summoning special-action
 * effects. Each effect is loaded with its private fields set, wrapped in an action through
 * SpecialActionTests' Action and Distance helpers, and run through the Game fixture's
 * aim-and-perform flow. Small local builders make weapon instances, modifiers and revive effects.
 * A probe effect listed after a weapon-lending effect records the weapon the user holds
 * mid-action. Each test builds its own fresh Game and checks HP, armor, attack points, adrenaline,
 * equipped weapons and map entities once the flow has ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap.Weapons;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Heal;
using Rentetor.MetalSlug.Vehicles;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static Rentetor.MetalSlug.Characteristics.ModifierImplementation;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class HealWeaponVehicleTests
    {
        /// <summary>
        /// Builds a bare weapon on its own GameObject; the slot string is what the slot lookups in
        /// these tests match on, and the system ties it to a WeaponSystem asset.
        /// </summary>
        static WeaponInstance Weapon(string slot = null, WeaponSystem system = null)
            => new GameObject("Weapon").AddComponent<WeaponInstance>().Set("_slot", slot).Set("_system", system);

        /// <summary>An effect that records the weapon in the user's hands when it runs.</summary>
        class WeaponProbe : SpecialActionEffect
        {
            /// <summary>
            /// Set by Run to the weapon equipped when the probe's turn in the effect list comes, so
            /// after any earlier effect has swapped weapons.
            /// </summary>
            public WeaponInstance held;
            /// <summary>
            /// Usability at that same moment, since the tests also check the weapon after the
            /// action, when it may differ.
            /// </summary>
            public bool couldFire;
            public override EffectDescription GetDescription() => null;
            public override IEnumerator Run(SAContext context)
            {
                held = context.user.EquippedWeapon;
                couldFire = held.IsUseable;
                yield break;
            }
            /// <summary>
            /// Nothing to undo, so cleanup returns without waiting.
            /// </summary>
            public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
        }

                /// <summary>
                /// A modifier with no source; with Multiply, 50 halves in these tests (6 adrenaline
                /// becomes 3 HP), so the value reads as a percentage.
                /// </summary>
                static ModifierImplementation Modifier(EModifierOperation operation, int value) => new ModifierImplementation(null, operation, value);

        static ReviveEffect Revive(Game game, UnitsTrackedData data, string source, ModifierImplementation modifier = null, int fixedHealth = 5, bool revertDeath = false)
        {
            // The health-source enum is private to ReviveEffect, so it is found by name; the
            // source string must match one of its members exactly or Enum.Parse throws.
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
            var hurt = game.Unit("Ann", 2, 0);
            var scratched = game.Unit("Ben", 0, 2);
            var enemy = game.Unit("Raider", 4, 4, enemy: true);
            var dead = game.Unit("Fio", 4, 0);
            dead.KillImmediate();
            hurt.SetHP(3);
            scratched.SetHP(8);
            enemy.SetHP(3);
            // Each living player unit gains the flat _toHeal of 5: 3 becomes 8, 8 stops at the
            // maximum 10 rather than 13, and the user already at 10 stays there.
            var effect = Deserializer.Load<HealTeamEffect>(("_playerParty", game.Players), ("_toHeal", 5), ("_healManager", Deserializer.Load<HealManager>()), ("_healFx", new FxHandle()));

            Assert.NotNull(game.Use(Action(new[] { Distance(0, 0) }, new[] { effect }), user, game[0, 0]));

            Assert.Equal(8, hurt.HP);
            Assert.Equal(10, scratched.HP);
            Assert.Equal(10, user.HP);
            Assert.Equal(3, enemy.HP);
            Assert.False(dead.Alive);
            // Once the flow idles, the renderer must be plain white again, so no tint from the
            // heal is left on the unit.
            Assert.Equal(Color.white, hurt.View.Renderer.color);
        }

        [Fact]
        public void Revive_BringsTheDeadAllyBackWithTheFixedHealth()
        {
            var game = new Game();
            var data = Deserializer.Load<UnitsTrackedData>();
            // Two actions let the user use the revive and then aim it a second time below.
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var ally = game.Unit("Ann", 2, 0);
            var other = game.Unit("Ben", 0, 2);
            ally.KillImmediate();
            other.KillImmediate();
            ally.SetAttackPoints(0);
            // The death is recorded on the current turn and NewTurn then moves on, so it counts as
            // an earlier turn and the revived ally gets its 1 action back.
            data.RecordDeath(ally, game.Flow.Turns);
            game.Flow.NewTurn();
            var revive = Action(new[] { Distance(1, 2) }, new[] { Revive(game, data, "FixedAmount", fixedHealth: 4) });

            Assert.NotNull(game.Use(revive, user, game[2, 0]));

            Assert.True(ally.Alive);
            Assert.Equal(4, ally.HP);
            Assert.Equal(10, user.HP);
            Assert.Contains(ally, game.Map.Entities);
            // Dead since an earlier turn, it gets a fresh turn.
            Assert.Equal(1, ally.AttackPoints);

            // With no character target set, the one lying on the tile is revived, as previewed.
            var context = game.Aim(revive, user, game[0, 2]);
            // With the character target cleared, the effect must fall back to the dead unit on the
            // targeted tile.
            context.characterTarget = null;
            PlayerLoop.Run(game.Flow.PerformSpecialAction(context));
            Assert.True(other.Alive);
        }

        [Fact]
        public void Revive_TakingTheUsersHealth_TheUserPaysTheHealUnlessAtOneHealth_NoFreshTurnTheTurnOfDeath()
        {
            var game = new Game();
            var data = Deserializer.Load<UnitsTrackedData>();
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var ally = game.Unit("Ann", 2, 0);
            var other = game.Unit("Ben", 0, 2);
            ally.KillImmediate();
            other.KillImmediate();
            // Dead this turn: revived, it gets no fresh turn.
            ally.SetAttackPoints(0);
            // No NewTurn follows, so the death and the revive fall in the same turn and the ally's
            // 0 attack points stay.
            data.RecordDeath(ally, game.Flow.Turns);
            // TakeUserHealth at 50 percent: the user at 10 HP gives 5, so both end at 5.
            var action = Action(new[] { Distance(1, 2) }, new[] { Revive(game, data, "TakeUserHealth", Modifier(EModifierOperation.Multiply, 50)) });

            game.Use(action, user, game[2, 0]);
            Assert.Equal(5, ally.HP);
            Assert.Equal(5, user.HP);
            Assert.Equal(0, ally.AttackPoints);

            // At 1 HP the user heals at least 1 and pays nothing.
            user.SetHP(1);
            // Half of 1 HP is below one point, yet the revived unit still gets 1 and the user
            // keeps its single point.
            game.Use(action, user, game[0, 2]);
            Assert.Equal(1, other.HP);
            Assert.Equal(1, user.HP);
        }

        [Fact]
        public void RepairVehicle_RaisesTheArmorByTheModifiersGain_UpToItsMaximum()
        {
            var game = new Game();
            // Two actions cover the two repairs in one turn.
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var slug = new GameObject("Slug").AddComponent<VehicleInstance>();
            slug.Init(Deserializer.Load<VehicleSheet>(("_maxArmor", 20)));
            slug.SetNode(game[1, 0]);
            game.Map.AddEntity(slug);
            // At 8 of 20 armor, 12 points are missing.
            slug.SetArmor(8);
            RepairVehicleEffect Repair(ModifierImplementation modifier)
                => Deserializer.Load<RepairVehicleEffect>(("_healManager", Deserializer.Load<HealManager>()), ("_modifier", modifier), ("_description", "Repair"));

            // Adding 5 takes 8 to 13.
            game.Use(Action(new[] { Distance(1, 1) }, new[] { Repair(Modifier(EModifierOperation.Add, 5)) }), user, game[1, 0]);
            Assert.Equal(13, slug.CurrentArmor);

            // At 300 percent the gain far exceeds the 7 points still missing, so armor stops at
            // the maximum 20.
            game.Use(Action(new[] { Distance(1, 1) }, new[] { Repair(Modifier(EModifierOperation.Multiply, 300)) }), user, game[1, 0]);
            Assert.Equal(20, slug.CurrentArmor);
        }

        [Fact]
        public void ConvertAdrenalineToHealth_HealsTheUserByItsConvertedAdrenaline()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            user.SetHP(2);
            user.SetAdrenaline(6);
            var effect = Deserializer.Load<ConvertAdrenalineToHealthEffect>(("_healManager", Deserializer.Load<HealManager>()), ("_convertModifier", Modifier(EModifierOperation.Multiply, 50)));

            // Half of the 6 adrenaline is 3, so HP goes from 2 to 5, and the adrenaline itself is
            // not spent.
            Assert.NotNull(game.Use(Action(new[] { Distance(0, 0) }, new[] { effect }), user, game[0, 0]));

            Assert.Equal(5, user.HP);
            Assert.Equal(6, user.Adrenaline);
        }

        [Fact]
        public void OverrideWeapon_LendsTheSheetsWeaponWhileAimed_AndGivesBackTheUsersOwn()
        {
            var game = new Game();
            var own = Weapon("main");
            var user = Game.Armed(game.Unit("Marco", 0, 0), own);
            var sheet = Deserializer.Load<WeaponSheet>(("_maxAmmo", 3));
            var effect = Deserializer.Load<OverrideWeaponEffect>(("_weapon", sheet), ("_equipWeapon", Deserializer.Load<EquipWeapon>()),
                ("_weaponPrefab", Weapon("main")), ("_overrideWeaponView", true));
            var probe = ScriptableObject.CreateInstance<WeaponProbe>();
            // The probe follows the override in the effect list, so it runs while the sheet's
            // weapon is still lent.
            var action = Action(new[] { Distance(1, 1) }, new SpecialActionEffect[] { effect, probe });

            // Aiming alone already swaps the weapon in, so the preview shows the lent one in the
            // view.
            var context = game.Aim(action, user, game[1, 0]);
            Assert.Same(sheet, user.EquippedWeapon.Sheet);
            Assert.Same(user.EquippedWeapon, user.View.ShownWeapon);
            PlayerLoop.Run(game.Flow.PerformSpecialAction(context));

            // The lent weapon carries the sheet and starts full at its 3 max ammo.
            Assert.Same(sheet, probe.held.Sheet);
            Assert.Equal(3, probe.held.CurrentAmmo);
            // When the flow ends, the user holds its own instance again, the same object, and the
            // view shows it.
            Assert.Same(own, user.EquippedWeapon);
            Assert.Same(own, user.View.ShownWeapon);
        }

        [Fact]
        public void GunbotOverrideWeapon_LendsNadiasHandgunForcedToFire_ElseItsOwnInstance()
        {
            var game = new Game();
            var handgun = Deserializer.Load<WeaponSystem>();
            var nadiaSheet = Deserializer.Load<CharacterSheet>(("_displayName", "Nadia"), ("_maxHealth", 10));
            // Two actions: the effect is used twice in one turn.
            var user = Game.Armed(game.Unit("Gunbot", 0, 0, actions: 2), Weapon("main"));
            // The ally's main-slot weapon of the handgun system costs 1 ammo per attack and
            // reports unusable once the action is over.
            var empty = Weapon("main", handgun).Set("_ammoPerAttack", 1);
            // Giving this unit the sheet passed as _nadia is what makes the effect find it in the
            // player party.
            var nadia = Game.Armed(game.Unit("Nadia", 4, 4, sheet: nadiaSheet), empty);
            var fallback = Weapon("main");
            var effect = Deserializer.Load<GunbotOverrideWeaponEffect>(("_handgun", handgun), ("_nadia", nadiaSheet), ("_playerParty", game.Players),
                ("_equipWeapon", Deserializer.Load<EquipWeapon>()), ("_weaponPrefab", fallback), ("_weapon", Deserializer.Load<WeaponSheet>()));
            var probe = ScriptableObject.CreateInstance<WeaponProbe>();
            var action = Action(new[] { Distance(1, 1) }, new SpecialActionEffect[] { effect, probe });

            game.Use(action, user, game[1, 0]);
            // While lent, the ally's own instance is forced usable; afterwards it is unusable
            // again.
            Assert.Same(empty, probe.held);
            Assert.True(probe.couldFire);
            Assert.False(empty.IsUseable);

            // With that unit dead, a new weapon is made instead, being neither the ally's instance
            // nor the prefab object itself.
            nadia.KillImmediate();
            game.Use(action, user, game[1, 0]);
            Assert.NotSame(empty, probe.held);
            Assert.NotSame(fallback, probe.held);
        }

        [Fact]
        public void VehicleInvocation_LandsTheBiomesVehicleAfterTheDelay()
        {
            var game = new Game();
            var desert = Deserializer.Load<BiomeSheet>();
            game.Map.Set("_biome", desert);
            var user = game.Unit("Marco", 0, 0);
            // Builds a vehicle sheet whose prefab is a fresh VehicleInstance with its renderer on
            // the Units sorting layer.
            VehicleSheet Sheet(string name)
            {
                var prefab = new GameObject(name).AddComponent<VehicleInstance>();
                prefab.View.Renderer.sortingLayerName = "Units";
                return Deserializer.Load<VehicleSheet>(("_displayName", name), ("_prefab", prefab));
            }
            var camel = Sheet("Camel");
            // Maps the desert biome set on the map to the camel, so the default slug sheet must
            // not be chosen.
            var entry = new VehicleInvocationEffect.VehicleByBiome().Set("_biome", desert).Set("_vehicle", camel);
            var marker = new GameObject("Flare");
            marker.AddComponent<DelayedVehicleInvocation>();
            // With _delaysInTurn at 1, nothing lands on the turn of use; the flare marker prefab
            // is passed as an asset reference.
            var effect = Deserializer.Load<VehicleInvocationEffect>(("_delaysInTurn", 1), ("_vehicleByBiome", new List<VehicleInvocationEffect.VehicleByBiome> { entry }),
                ("_defaultVehicle", Sheet("Slug")), ("_delayedInvocationPrefabRef", new AssetReferenceGameObject(marker)));

            Assert.NotNull(game.Use(Action(new[] { Distance(1, 2) }, new[] { effect }), user, game[2, 0]));
            Assert.False(game.Map.TryFindVehicleOnNode(game[2, 0], out _));

            game.Flow.NewTurn();
            // A turn later, the vehicle stands on the targeted tile.
            Assert.True(game.Map.TryFindVehicleOnNode(game[2, 0], out var vehicle));
            Assert.Same(camel, vehicle.Sheet);
            // A further turn must not summon a second vehicle.
            game.Flow.NewTurn();
            Assert.Single(game.Map.Entities, entity => entity is VehicleInstance);
        }

        [Fact]
        public void DeactivateWeapon_TakesTheWeaponOnTheSlotOffTheUser()
        {
            var game = new Game();
            var gun = Weapon("main");
            var lent = Weapon("assist");
            var user = Game.Armed(game.Unit("Marco", 0, 0), gun, lent);
            // The effect names the slot whose weapon it removes, here assist.
            var effect = Deserializer.Load<DeactivateWeaponEffect>(("_weaponToGiveToAssist", "assist"));

            Assert.NotNull(game.Use(Action(new[] { Distance(1, 1) }, new[] { effect }), user, game[1, 0]));

            Assert.False(user.TryGetWeaponOnSlot("assist", out _));
            // The main-slot weapon stays, the very same instance.
            Assert.True(user.TryGetWeaponOnSlot("main", out var kept));
            Assert.Same(gun, kept);
        }
    }
}
