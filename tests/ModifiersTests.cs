/*
 * Tests how modifiers and the special-action effects built on them change a characteristic,
 * adrenaline, surge, power, action points, weapons and abilities. Each test gets a fresh game with
 * three units: the user at (0,0), an ally at (1,0) and an enemy at (2,0). One characteristic with
 * a default of 5 stands in for every modified value, so each expected number is worked out from 5.
 * Use performs an action end to end. Aim only selects and targets it, so a test can preview,
 * perform or cancel it by hand. A Probe placed last in an action records the value while the
 * action runs, which shows modifiers that are gone once the action ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Characteristics.ModifierImplementation;
using SBonus = Rentetor.MetalSlug.TacticMap.ApplyStatusDurationBonusTable.SBonus;

namespace Rentetor.MetalSlug.Tests
{
    public class ModifiersTests
    {
        /// <summary>
        /// Reads the characteristic on the target character (onTarget) or on the user while the
        /// action is running, and keeps it in seen. Effects run in list order, so a Probe placed
        /// after an effect sees that effect's action-scoped modifiers. Clean does nothing.
        /// </summary>
        class Probe : SpecialActionEffect
        {
            public Characteristic c;
            public bool onTarget;
            public int seen;
            public override EffectDescription GetDescription() => null;
            public override IEnumerator Run(SAContext context) { seen = (onTarget ? context.characterTarget : context.user).GetCharacteristicValue(c); yield break; }
            public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
        }

        readonly Game game = new Game();
        /// <summary>
        /// Base value 5. Every assertion on D or probe.seen is this base plus or times the
        /// modifiers under test.
        /// </summary>
        readonly Characteristic dmg = Load<Characteristic>(("_defaultValue", 5));
        /// <summary>
        /// Holds combo and power per unit. Effects that take it through Td share this instance, so
        /// the test can read the values back through data.
        /// </summary>
        readonly UnitsTrackedData data = Load<UnitsTrackedData>();
        /// <summary>
        /// Loaded in the constructor because the Td property needs the instance field data, which a
        /// field initializer cannot use.
        /// </summary>
        readonly ApplyAdrenaline adr;
        readonly CharacterInstance user, ally, enemy;

        /// <summary>
        /// xUnit builds a new instance for each test method, so every test starts from an untouched
        /// game, data and set of units.
        /// </summary>
        public ModifiersTests()
        {
            adr = Load<ApplyAdrenaline>(Td);
            user = game.Unit("Marco", 0, 0);
            ally = game.Unit("Ann", 1, 0);
            enemy = game.Unit("Raider", 2, 0, enemy: true);
        }

        (string, object) A => ("_applyAdrenaline", adr);
        (string, object) Td => ("_trackedData", data);
        /// <summary>
        /// The current value of the shared characteristic on a unit, with all modifiers applied.
        /// </summary>
        int D(CharacterInstance unit) => unit.GetCharacteristicValue(dmg);
        /// <summary>
        /// Builds an asset whose serialized fields are set from name/value pairs, so tests can
        /// configure private fields.
        /// </summary>
        static T Load<T>(params (string, object)[] fields) where T : ScriptableObject => Deserializer.Load<T>(fields);
        Modifiers Mods(params ModifierImplementation[] m) => Load<Modifiers>(("_modifiers", new List<ModifierImplementation>(m)));
        /// <summary>
        /// Modifies the shared characteristic and adds by default. Multiply values are percentages:
        /// 200 doubles the value, as Modifiers_StackAndOrder works out.
        /// </summary>
        ModifierImplementation Mod(int value, EModifierOperation op = EModifierOperation.Add) => new ModifierImplementation(dmg, op, value);
        /// <summary>
        /// Distance 0 to 3 lets an action target the user's own tile as well as tiles up to three
        /// away.
        /// </summary>
        static SpecialAction Action(params SpecialActionEffect[] effects) => SpecialActionTests.Action(new[] { SpecialActionTests.Distance(0, 3) }, effects);
        Probe Probing(bool onTarget = false) { var p = ScriptableObject.CreateInstance<Probe>(); p.c = dmg; p.onTarget = onTarget; return p; }

        /// <summary>
        /// Stops before performing. The returned context can be passed to UpdatePreview,
        /// PerformSpecialAction or CancelSpecialAction. The target is both set and queued.
        /// </summary>
        SAContext Aim(SpecialAction action, Node target)
        {
            var context = game.Flow.SelectSpecialAction(user, action);
            context.SetTarget(target);
            context.EnqueueTarget(target);
            return context;
        }

        /// <summary>
        /// Defaults to the user acting on (1,0), the ally's tile.
        /// </summary>
        SAContext Use(SpecialAction action, CharacterInstance by = null, Node target = null) => game.Use(action, by ?? user, target ?? game[1, 0]);

        [Fact]
        public void ModifiersEffect()
        {
            // A turn-typed modifier with two charges: 5+2 = 7. An attack charge and an
            // end-of-movement charge in the same turn leave it at 7. After NewTurn, one more
            // end-of-movement charge brings it back to 5.
            Use(Action(Load<ModifiersEffect>(("_type", EModifiersType.Turn), ("_charges", 2), ("_modifiers", Mods(Mod(2))))), user);
            Assert.Equal(7, D(user));
            user.UseModifiersCharge(EChargeType.AttackPerformed);
            user.UseModifiersCharge(EChargeType.EndMovement);
            Assert.Equal(7, D(user));
            PlayerLoop.Run(user.NewTurn());
            user.UseModifiersCharge(EChargeType.EndMovement);
            Assert.Equal(5, D(user));

            var probe = Probing(true);
            // An action-typed modifier on the target exists only during the action: the probe on
            // the ally sees 5+3 = 8, and afterwards the ally reads 5.
            Use(Action(Load<ModifiersEffect>(("_type", EModifiersType.Action), ("_target", EModifierTarget.Target), ("_modifiers", Mods(Mod(3)))), probe));
            Assert.Equal(8, probe.seen);
            Assert.Equal(5, D(ally));
        }

        [Fact]
        public void TeamAndAbilityModifiers()
        {
            // Two attack points let the user perform two actions this turn.
            user.Set("_attackPointsPerTurn", 2);
            var dead = game.Unit("Ben", 3, 3);
            dead.KillImmediate();
            // The team modifier is +1 on the players' party: the user and the ally read 6, while
            // the killed player unit and the enemy stay at 5.
            Use(Action(Load<ModifiersTeamEffect>(("_type", EModifiersType.Mission), ("_party", game.Players), ("_modifiers", Mods(Mod(1))))));
            Assert.Equal((6, 6, 5, 5), (D(user), D(ally), D(dead), D(enemy)));

            var ability = Load<Ability>();
            var probe = Probing();
            var action = Action(Load<AbilityModifiersEffect>(("_ability", ability), ("_modifiers", Mods(Mod(4)))), probe);
            // The ally acts on the user's tile while no unit holds the ability. The probe reads
            // the ally, at its team-boosted 6.
            Use(action, ally, game[0, 0]);
            Assert.Equal(6, probe.seen);
            ally.AddAbility(ability);
            // Now the user targets the ally, which holds the ability: 6+4 = 10 during the action,
            // and the user is back to 6 after it.
            Use(action);
            Assert.Equal(10, probe.seen);
            Assert.Equal(6, D(user));
        }

        [Fact]
        public void ModifiersCondition()
        {
            var mods = Mods(Mod(1));
            var lacks = Load<ModifiersCondition>(("_modifiers", mods));
            var action = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(0, 3) }, new SpecialActionEffect[0], lacks);
            // Previewed modifiers do not make the condition fail. The same modifiers applied for
            // real make the action unusable.
            user.AddModifiersPreview(mods, true);
            Assert.True(action.CanUse(game.Map, user));
            user.AddModifiers(mods, true);
            Assert.False(action.CanUse(game.Map, user));
        }

        [Fact]
        public void ValueModifiers()
        {
            // Combo 3 and power 2, plus one unit on the after-image sheet and one electric mine,
            // are what the four converting effects count.
            data.AddCombo(user, 3);
            data.SetPower(user, 2);
            var image = Load<CharacterSheet>();
            game.Unit("Image", 4, 4, sheet: image);
            game.Map.SpawnProp(Load<TacticMapFactory>(), game[4, 0]).AddModule<ElectricMine>();
            var probe = Probing();
            var action = Action(
                Load<ComboDamageModifierEffect>(Td, ("_damage", dmg), ("_comboModifiers", Mods(Mod(200, EModifierOperation.Multiply)))),
                Load<ConvertPowerToModifiersEffect>(Td, ("_impactedCharacteristic", dmg), ("_valueModifiers", Mods())),
                Load<ConvertAfterImagesCountToModifiersEffect>(("_playerParty", game.Players), ("_afterImageSheet", image), ("_impactedCharacteristic", dmg), ("_valueModifiers", Mods())),
                Load<ConvertElectricMinesCountToModifiersEffect>(("_impactedCharacteristic", dmg), ("_valueModifiers", Mods())), probe);

            Use(action, user);
            // Base 5, then one term per effect in list order: the combo of 3 doubled to 6, the
            // power of 2, and one each for the single after-image and the single mine. Afterwards
            // the user is back to 5, the combo is spent to 0 and the power of 2 is kept.
            Assert.Equal(5 + 6 + 2 + 1 + 1, probe.seen);
            Assert.Equal(5, D(user));
            Assert.Equal((0, 2), (data.CurrentCombo(user), data.GetPower(user)));
        }

        [Fact]
        public void Modifiers_StackAndOrder()
        {
            var add = Mods(Mod(2));
            user.AddModifiers(add, true);
            user.AddModifiers(add, true);
            user.AddModifiers(Mods(Mod(200, EModifierOperation.Multiply)), true);
            // Adds are applied before multiplies whatever the order they were added in:
            // (5+2+2)×200% = 18.
            Assert.Equal(18, D(user));
            user.AddModifiers(add, false);
            // Removing one instance of a stacked add takes off a single +2: (5+2)×200% = 14.
            Assert.Equal(14, D(user));
        }

        [Fact]
        public void AdrenalineEffects()
        {
            user.Set("_attackPointsPerTurn", 2);
            ally.SetAdrenaline(20);
            var effect = Load<AdrenalineModifierEffect>(A, ("_modifier", Mod(150, EModifierOperation.Multiply)));
            var action = Action(effect);
            var context = Aim(action, game[1, 0]);
            // Calling UpdatePreview twice must not stack the preview. 20×150% = 30 gives a
            // previewed gain of 10.
            action.UpdatePreview(context);
            action.UpdatePreview(context);
            Assert.Equal(10, ally.AdrenalinePreview);
            Use(action);
            // Using the action applies the previewed 10 (20 → 30) and clears the preview.
            Assert.Equal((30, 0), (ally.Adrenaline, ally.AdrenalinePreview));

            var team = Load<AddAdrenalineToTeamEffect>(A, ("_party", game.Players), ("_adrenalineGain", 80), ("_healFx", new FxHandle()));
            Use(Action(team), user);
            // +80 to each player: the user goes 0 → 80, and the ally's 30+80 = 110 is held at 100.
            // The enemy gets nothing.
            Assert.Equal((80, 100, 0, 0), (user.Adrenaline, ally.Adrenaline, ally.AdrenalinePreview, enemy.Adrenaline));
        }

        [Fact]
        public void DodgePowerAndWeaponEffects()
        {
            user.Set("_attackPointsPerTurn", 2);
            ally.Set("_attackPointsPerTurn", 4);
            // Surge 2 for the user, then transferred whole to the ally on (1,0).
            Use(Action(Load<AddDodgeEffect>(A, ("_gainedDodge", 2), ("_targetSelf", true))));
            Use(Action(Load<TransferDodgeEffect>(A)));
            Assert.Equal((0, 2), (user.Surge, ally.Surge));
            Use(Action(Load<WarmingUpEffect>(A, ("_dodgeGain", 2), ("_powerGain", 5))), ally, game[0, 0]);
            // The ally acts on the user's tile. The expected 3 surge and 3 power are below the raw
            // sums of 2+2 and 0+5.
            Assert.Equal((3, 3), (ally.Surge, data.GetPower(ally)));

            var weapon = new GameObject("Gun").AddComponent<WeaponInstance>();
            ally.SetEquippedWeapon(weapon);
            var max = Load<MaxPowerBonusEffect>(A, ("_bonus", Mods(Mod(3))));
            var aimed = game.Aim(Action(max), ally, game[0, 0]);
            // Aimed then cancelled, the bonus leaves the weapon's value at 5.
            PlayerLoop.Run(game.Flow.CancelSpecialAction(aimed));
            Assert.Equal(5, weapon.GetValue(dmg));
            Use(Action(max), ally, game[0, 0]);
            // Performed, it empties the ally's power. The weapon still reads 5 once the action is
            // over.
            Assert.Equal((0, 5), (data.GetPower(ally), weapon.GetValue(dmg)));
            data.SetPower(ally, 2);
            Use(Action(Load<ConsumePowerEffect>(A)), ally, game[0, 0]);
            Assert.Equal(0, data.GetPower(ally));
            Use(Action(Load<CooldownEffect>(("_cooldown", new Values.IntValueRef().Set("_constant", 2)))), ally, game[0, 0]);
            // A two-turn cooldown drops by one at the ally's next turn.
            Assert.Equal(2, weapon.Cooldown);
            PlayerLoop.Run(ally.NewTurn());
            Assert.Equal(1, weapon.Cooldown);
        }

        [Fact]
        public void CostEffects()
        {
            user.Set("_attackPointsPerTurn", 3);
            game.Flow.Set("_unitsData", data);
            user.SetAdrenaline(50);
            // Costs 30 adrenaline and refunds it. The units' data is given to the flow first,
            // which AdrenalineCost also reads.
            var costly = Action(Load<RefundAdrenalineEffect>(Td, A)).Set("_adrenalineCost", 30);
            Use(Action(Load<OverrideSpecialActionCostEffect>(Td, ("_overridenCost", 10))));
            Use(costly);
            // After the cost override, the refunding action leaves adrenaline at 50, and its cost
            // reads 30 again afterwards.
            Assert.Equal((50, 30), (user.Adrenaline, costly.AdrenalineCost(user, data)));
            Use(Action().Set("_adrenalineCost", 30));
            // A plain 30-cost action is charged in full: 50 → 20.
            Assert.Equal(20, user.Adrenaline);
        }

        [Fact]
        public void ActionPointEffects()
        {
            // A special action takes one of its user's actions; these give actions back.
            ally.Set("_movement", Load<Characteristic>(("_defaultValue", 4)));
            // The ally acts on itself and ends with one attack point.
            Use(Action(Load<ModifyActionPointEffect>(("_target", 1), ("_type", 1), ("_modifier", Mod(1)))), ally, game[1, 0]);
            Assert.Equal(1, ally.AttackPoints);
            ally.SetMovementPoints(0);
            Use(Action(Load<RefillActionsEffect>(("_useTargetsQueue", false))), ally, game[1, 0]);
            // Refill restores movement to the characteristic's 4, and attack points stay at 1.
            Assert.Equal((4, 1), (ally.MovementPoints, ally.AttackPoints));

            user.Set("_attackPointsPerTurn", 3);
            var glint = Load<GlintConditionalBonusActionEffect>(("_applyBonusAction", Load<ApplyBonusAction>()), ("_characterParty", game.Players));
            Use(Action(glint));
            // Aimed at the ally, the glint bonus gives back the action just spent, so the user
            // keeps 3. Aimed at the enemy's tile it does not, and the user goes to 2.
            Assert.Equal(3, user.AttackPoints);
            Use(Action(glint), user, game[2, 0]);
            Assert.Equal(2, user.AttackPoints);
            Use(Action(Load<ForcedMarchEffect>(("_applyBonus", Load<ApplyBonusMovement>()), ("_fx", new FxHandle()), ("_fxConfig", new FxAnimationEffect.Config()))));
            // The ally had 4 movement points after the refill and ends with 7.
            Assert.Equal(7, ally.MovementPoints);

            // Made available again, an action can be used again the same turn; a plain one can't.
            var again = Action(Load<SetActionAvailableEffect>());
            Use(again);
            // Use returns null when the action can't be used; these asserts check that return
            // value.
            Assert.NotNull(Use(again));
            var plain = Action();
            Assert.NotNull(Use(plain));
            Assert.Null(Use(plain));
        }

        [Fact]
        public void OverrideAbilitiesEffect()
        {
            var given = Load<Ability>();
            var own = Load<Ability>();
            user.Sheet.Set("_abilities", new List<Ability> { own });
            var action = Action(Load<OverrideAbilitiesEffect>(("_toAdd", new List<Ability> { given }), ("_toCancel", new List<Ability> { own })));
            var context = game.Aim(action, user, game[1, 0]);
            // While only aimed, the preview already swaps abilities: the user has the given one
            // and has lost its own.
            Assert.True(user.HasAbility(given) && !user.HasAnyAbility(new[] { own }));
            PlayerLoop.Run(game.Flow.PerformSpecialAction(context));
            // Performing the action undoes the swap: the given ability is gone and the sheet's own
            // is back.
            Assert.True(!user.HasAbility(given) && user.HasAbility(own));
        }

        [Fact]
        public void RefuelEffect()
        {
            var image = game.Unit("Image", 1, 1, sheet: Load<CharacterSheet>());
            // The image unit is initialised before the refuel so it can take modifiers and
            // statuses.
            PlayerLoop.Run(image.Init(null, image.Sheet, dmg, EDirection.Down));
            var (status, ability) = (Load<Status>(), Load<Ability>());
            user.AddAbility(ability);
            var table = Load<ApplyStatusDurationBonusTable>(("_bonuses", new List<SBonus> { new SBonus { ability = ability, turns = 1 } }));
            // The bonus-status list's element type is a non-public nested type, so the list is
            // built through reflection.
            var bonus = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(RefuelEffect).GetNestedType("BonusStatuses", BindingFlags.NonPublic)));
            bonus.Add(Game.Nested<RefuelEffect>("BonusStatuses", ("status", status), ("duration", 2)));
            var effect = Load<RefuelEffect>(("_afterImageSheet", image.Sheet), ("_bonusTable", table), ("_unitsData", data),
                ("_bonus", Game.Nested<RefuelEffect>("SBonus", ("modifiers", Mods(Mod(2))), ("statuses", bonus))));
            var action = Action(effect);
            var context = Aim(action, image.CurrentNode);

            action.UpdatePreview(context);
            // The preview already applies the +2 (5 → 7) and the status.
            Assert.True(image.HasStatus(status) && D(image) == 7);
            // Confirmed: the flow takes the preview off, then performs.
            PlayerLoop.Run(game.Flow.PerformSpecialAction(context));
            // Duration 3: the configured 2 plus 1 from the table, because the user holds the
            // listed ability.
            Assert.Equal((7, 3), (D(image), image.GetStatusDuration(status)));
            image.SetHP(7);
            PlayerLoop.Run(image.NewTurn());
            // At the image's next turn the +2 is gone, the status drops by one turn and HP goes
            // from 7 to 5.
            Assert.Equal((5, 2, 5), (D(image), image.GetStatusDuration(status), image.HP));
        }

        [Fact]
        public void MoveAllyBonusesEffect()
        {
            user.Set("_attackPointsPerTurn", 2);
            var (status, ability) = (Load<Status>(), Load<Ability>());
            var effect = Load<MoveAllyBonusesEffect>(
                ("_helpingHand", Game.Nested<MoveAllyBonusesEffect>("SHelpingHand", ("ability", ability), ("bonusMovement", Load<ApplyBonusMovement>()))),
                ("_remotivate", Game.Nested<MoveAllyBonusesEffect>("SRemotivate", ("ability", ability), ("adrenalineBonus", 10), ("applyAdrenaline", adr))),
                ("_hasteTag", Game.Nested<MoveAllyBonusesEffect>("SHasteTag", ("ability", ability), ("status", status))));
            var action = Action(effect);
            // Each of the three bonuses is keyed to this ability, so giving it to the user turns
            // all of them on.
            user.AddAbility(ability);
            var context = Aim(action, game[1, 0]);
            action.UpdatePreview(context);
            // Previewing on the ally shows the adrenaline bonus of 10 before anything is applied.
            Assert.Equal(10, ally.AdrenalinePreview);

            Use(action);
            effect.CleanBeforeUpdate(context);
            // After the action and CleanBeforeUpdate, the ally has 3 movement points and 10
            // adrenaline, and the preview is cleared.
            Assert.Equal((3, 10, 0), (ally.MovementPoints, ally.Adrenaline, ally.AdrenalinePreview));
            Use(action, user, game[2, 0]);
            // Aimed at the enemy's tile, the same action applies the status to the enemy.
            Assert.True(enemy.HasStatus(status));
        }

        [Fact]
        public void ComboEffectsListEffect()
        {
            user.Set("_attackPointsPerTurn", 2);
            data.AddCombo(user, 3);
            var list = Load<ComboEffectsListEffect>(Td, ("_requiredCombo", 2), ("_commonEffects", new List<SpecialActionEffect>()),
                ("_comboEffects", new List<SpecialActionEffect> { Load<WarmingUpEffect>(A, ("_dodgeGain", 0), ("_powerGain", 2)) }),
                ("_regularEffects", new List<SpecialActionEffect> { Load<AddDodgeEffect>(A, ("_targetSelf", true)) }));
            // Combo 3 meets the required 2, so the first use runs the combo list and adds 2 power.
            // The second use runs the regular list, and the self-targeted dodge gives 1 surge.
            Use(Action(list));
            Use(Action(list));
            // The combo ends at 1.
            Assert.Equal((1, 2, 1), (data.CurrentCombo(user), data.GetPower(user), user.Surge));
        }
    }
}
