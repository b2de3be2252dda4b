using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.MetalSlug.TacticMap.Characters;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Characteristics.ModifierImplementation;

namespace Rentetor.MetalSlug.Tests
{
    public class ModifiersTests
    {
        /// <summary>Reads a unit's value of a characteristic while the action runs.</summary>
        class ProbeEffect : SpecialActionEffect
        {
            public Characteristic characteristic;
            public bool onTarget;
            public int seen = -1;
            public override EffectDescription GetDescription() => null;
            public override IEnumerator Run(SAContext context) { seen = (onTarget ? context.characterTarget : context.user).GetCharacteristicValue(characteristic); yield break; }
            public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
        }

        readonly Game game = new Game();
        readonly Characteristic damage = Deserializer.Load<Characteristic>(("_displayName", "Damage"), ("_defaultValue", 5));
        readonly UnitsTrackedData data = Deserializer.Load<UnitsTrackedData>();
        readonly CharacterInstance user, ally, enemy;

        public ModifiersTests()
        {
            user = game.Unit("Marco", 0, 0);
            ally = game.Unit("Eri", 1, 0);
            enemy = game.Unit("Rebel", 2, 0, enemy: true);
        }

        Modifiers Mods(params ModifierImplementation[] modifiers) => Deserializer.Load<Modifiers>(("_modifiers", new List<ModifierImplementation>(modifiers)));
        ModifierImplementation Add(int value, Characteristic characteristic = null) => new ModifierImplementation(characteristic ?? damage, EModifierOperation.Add, value);
        ApplyAdrenaline Adrenaline() => Deserializer.Load<ApplyAdrenaline>(("_trackedData", data), ("_maxAdrenaline", 100), ("_maxSurge", 3), ("_maxPower", 3));
        SpecialAction Action(params SpecialActionEffect[] effects) => SpecialActionTests.Action(new[] { SpecialActionTests.Distance(0, 3) }, effects);
        T Effect<T>(params (string, object)[] fields) where T : ScriptableObject => Deserializer.Load<T>(fields);
        ProbeEffect Probe() { var p = ScriptableObject.CreateInstance<ProbeEffect>(); p.characteristic = damage; return p; }

        [Fact]
        public void ModifiersEffect_GivesChargedModifiersOnceAndEndMovementUsesThem()
        {
            var mods = Mods(Add(2));
            var effect = Effect<ModifiersEffect>(("_type", EModifiersType.Turn), ("_charges", 2), ("_modifiers", mods));
            var action = Action(effect);

            game.Use(action, user, game[1, 0]);
            PlayerLoop.Run(action.CancelPrepare(new SAContext(game.Map, user, action)));
            // The preview copy of Prepare is gone: the modifiers count once.
            Assert.Equal(7, user.GetCharacteristicValue(damage));
            user.UseModifiersCharge(EChargeType.AttackPerformed);
            user.UseModifiersCharge(EChargeType.EndMovement);
            Assert.Equal(7, user.GetCharacteristicValue(damage));
            user.UseModifiersCharge(EChargeType.EndMovement);
            Assert.Equal(5, user.GetCharacteristicValue(damage));
        }

        [Fact]
        public void ModifiersEffect_ActionTypeOnTargetLastsTheActionOnly()
        {
            var probe = Probe();
            probe.onTarget = true;
            var effect = Effect<ModifiersEffect>(("_type", EModifiersType.Action), ("_target", EModifierTarget.Target), ("_modifiers", Mods(Add(3))));
            var action = Action(effect, probe);

            game.Use(action, user, game[1, 0]);
            Assert.Equal(8, probe.seen);
            Assert.Equal(5, ally.GetCharacteristicValue(damage));
            Assert.Equal(5, user.GetCharacteristicValue(damage));
        }

        [Fact]
        public void ModifiersTeamEffect_GivesEveryLivingUnitOfTheParty()
        {
            var dead = game.Unit("Tarma", 3, 3);
            dead.KillImmediate();
            var effect = Effect<ModifiersTeamEffect>(("_type", EModifiersType.Mission), ("_party", game.Players), ("_modifiers", Mods(Add(1))));

            game.Use(Action(effect), user, game[1, 0]);
            Assert.Equal(6, user.GetCharacteristicValue(damage));
            Assert.Equal(6, ally.GetCharacteristicValue(damage));
            Assert.Equal(5, dead.GetCharacteristicValue(damage));
            Assert.Equal(5, enemy.GetCharacteristicValue(damage));
        }

        [Fact]
        public void ModifiersCondition_IgnoresPreviewModifiers()
        {
            var mods = Mods(Add(1));
            var lacks = Effect<ModifiersCondition>(("_modifiers", mods));
            var action = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(0, 3) }, new SpecialActionEffect[0], lacks);

            user.AddModifiersPreview(mods, true);
            Assert.True(action.CanUse(game.Map, user));
            user.AddModifiers(mods, true);
            Assert.False(action.CanUse(game.Map, user));
            lacks.Set("_hasModifiers", true);
            Assert.True(action.CanUse(game.Map, user));
        }

        [Fact]
        public void ComboDamageModifierEffect_ScalesDamageByComboThenConsumesIt()
        {
            data.AddCombo(user, 3);
            var probe = Probe();
            var effect = Effect<ComboDamageModifierEffect>(("_trackedData", data), ("_damage", damage),
                ("_comboModifiers", Mods(new ModifierImplementation(damage, EModifierOperation.Multiply, 200))));
            var action = Action(effect, probe);

            var context = game.Use(action, user, game[1, 0]);
            Assert.Equal(11, probe.seen);
            PlayerLoop.Run(action.CancelPrepare(context));
            Assert.Equal(5, user.GetCharacteristicValue(damage));
            Assert.Equal(0, data.CurrentCombo(user));
        }

        [Fact]
        public void ConvertValueToModifiersEffects_TurnPowerAndAfterImagesIntoModifiers()
        {
            var afterImage = Deserializer.Load<CharacterSheet>();
            game.Unit("Image", 4, 4, sheet: afterImage);
            game.Unit("Image", 4, 3, sheet: afterImage);
            data.SetPower(user, 2);
            var probe = Probe();
            var power = Effect<ConvertPowerToModifiersEffect>(("_trackedData", data), ("_impactedCharacteristic", damage), ("_valueModifiers", Mods()));
            var images = Effect<ConvertAfterImagesCountToModifiersEffect>(("_playerParty", game.Players), ("_afterImageSheet", afterImage), ("_impactedCharacteristic", damage), ("_valueModifiers", Mods()));
            var action = Action(power, images, probe);

            var context = game.Use(action, user, game[1, 0]);
            Assert.Equal(9, probe.seen);
            Assert.Equal(2, data.GetPower(user));
            PlayerLoop.Run(action.CancelPrepare(context));
            Assert.Equal(5, user.GetCharacteristicValue(damage));
        }

        [Fact]
        public void Modifiers_StackAddsThenMultipliesThenOverridesAndComeOffOneStackAtATime()
        {
            var add = Mods(Add(2));
            user.AddModifiers(add, true);
            user.AddModifiers(add, true);
            user.AddModifiers(Mods(new ModifierImplementation(damage, EModifierOperation.Multiply, 200)), true);
            Assert.Equal(18, user.GetCharacteristicValue(damage));
            user.AddModifiers(add, false);
            Assert.Equal(14, user.GetCharacteristicValue(damage));
            var set = Mods(new ModifierImplementation(damage, EModifierOperation.Override, 1));
            user.AddModifiers(set, EChargeType.AttackReceived, 1);
            Assert.Equal(1, user.GetCharacteristicValue(damage));
            user.UseModifiersCharge(EChargeType.AttackReceived);
            Assert.False(user.ContainsModifiersIgnorePreview(set));
            // None is never used up; a toggle off takes no charged stack while an uncharged one is there.
            user.AddModifiers(add, EChargeType.None, 1);
            user.UseModifiersCharge(EChargeType.None);
            user.AddModifiers(add, false);
            Assert.True(user.ContainsModifiersIgnorePreview(add));
            // A characteristic keeps its bounds.
            var bounded = Deserializer.Load<Characteristic>(("_defaultValue", 1), ("_minValue", 0), ("_maxValue", 2));
            user.AddModifiers(Mods(Add(-5, bounded)), true);
            Assert.Equal(0, user.GetCharacteristicValue(bounded));
        }
    }
}
