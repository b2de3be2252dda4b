using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.MetalSlug.TacticMap.Characters;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Characteristics.ModifierImplementation;

namespace Rentetor.MetalSlug.Tests
{
    /// <summary>Adrenaline, dodge and power; action points, availability, costs and ability overrides.</summary>
    public class AdrenalineTests
    {
        readonly Game game = new Game();
        readonly UnitsTrackedData data = Deserializer.Load<UnitsTrackedData>();
        readonly ApplyAdrenaline adrenaline;
        readonly CharacterInstance user, ally;

        public AdrenalineTests()
        {
            adrenaline = Deserializer.Load<ApplyAdrenaline>(("_trackedData", data), ("_maxAdrenaline", 100), ("_maxSurge", 3), ("_maxPower", 3));
            user = game.Unit("Marco", 0, 0);
            ally = game.Unit("Eri", 1, 0);
        }

        static SpecialAction Action(params SpecialActionEffect[] effects) => SpecialActionTests.Action(new[] { SpecialActionTests.Distance(0, 3) }, effects);
        static T Effect<T>(params (string, object)[] fields) where T : ScriptableObject => Deserializer.Load<T>(fields);

        [Fact]
        public void AdrenalineModifierEffect_PreviewsTheGainThenAddsIt()
        {
            ally.SetAdrenaline(20);
            var effect = Effect<AdrenalineModifierEffect>(("_applyAdrenaline", adrenaline), ("_modifier", new ModifierImplementation(null, EModifierOperation.Multiply, 150)), ("_description", ""));
            var action = Action(effect);
            var context = new SAContext(game.Map, user, action);
            context.EnqueueTarget(game[1, 0]);

            action.UpdatePreview(context);
            action.UpdatePreview(context);
            Assert.Equal(10, ally.AdrenalinePreview);
            effect.CleanBeforeUpdate(context);
            Assert.Equal(0, ally.AdrenalinePreview);

            game.Use(action, user, game[1, 0]);
            Assert.Equal(30, ally.Adrenaline);
            Assert.Equal(0, ally.AdrenalinePreview);
        }

        [Fact]
        public void DodgeEffects_AddAndTransferSurge()
        {
            game.Use(Action(Effect<AddDodgeEffect>(("_applyAdrenaline", adrenaline), ("_gainedDodge", 2), ("_targetSelf", true))), user, game[1, 0]);
            Assert.Equal(2, user.Surge);

            game.Use(Action(Effect<TransferDodgeEffect>(("_applyAdrenaline", adrenaline))), user, game[1, 0]);
            Assert.Equal(0, user.Surge);
            Assert.Equal(2, ally.Surge);

            game.Use(Action(Effect<WarmingUpEffect>(("_applyAdrenaline", adrenaline), ("_dodgeGain", 2), ("_powerGain", 1))), ally, game[0, 0]);
            Assert.Equal(3, ally.Surge);
            Assert.Equal(1, data.GetPower(ally));
        }

        [Fact]
        public void ConsumePowerEffect_EmptiesPower()
        {
            data.SetPower(user, 3);
            Assert.True(adrenaline.IsAtMaxPower(user));
            game.Use(Action(Effect<ConsumePowerEffect>(("_applyAdrenaline", adrenaline))), user, game[1, 0]);
            Assert.Equal(0, data.GetPower(user));
            Assert.False(adrenaline.IsAtMaxPower(user));
        }

        [Fact]
        public void ApplyAdrenaline_KeepsAdrenalineSurgeAndPowerInBounds()
        {
            Assert.Equal(100, adrenaline.AddAdrenaline(user, 150));
            Assert.Equal(-100, adrenaline.AddAdrenaline(user, -130));
            Assert.Equal(0, user.Adrenaline);
            Assert.Equal(3, adrenaline.AddSurge(user, 5));
            PlayerLoop.Run(adrenaline.AddPower(user, 7, null));
            Assert.Equal(3, data.GetPower(user));
        }

        [Fact]
        public void CostEffects_OverrideThenRefundWhatWasPaid()
        {
            user.SetAdrenaline(50);
            var costly = Action(Effect<RefundAdrenalineEffect>(("_trackedData", data), ("_applyAdrenaline", adrenaline)));
            costly.Set("_adrenalineCost", 30);

            game.Use(Action(Effect<OverrideSpecialActionCostEffect>(("_trackedData", data), ("_overridenCost", 10), ("_usesUntilCostReset", 1))), user, game[1, 0]);
            Assert.Equal(10, costly.AdrenalineCost(user, data));
            Assert.Equal(10, data.PaySpecialActionCost(user, costly));
            Assert.Equal(40, user.Adrenaline);
            // The override had one use.
            Assert.Equal(30, costly.AdrenalineCost(user, data));

            data.PaySpecialActionCost(user, costly);
            game.Use(costly, user, game[1, 0]);
            Assert.Equal(40, user.Adrenaline);

            costly.Set("_consumeAllAdrenaline", true);
            Assert.Equal(40, costly.AdrenalineCost(user, data));
        }

        [Fact]
        public void ActionPointEffects_ModifyRefillAndMakeAvailable()
        {
            var movement = Deserializer.Load<Characteristic>(("_defaultValue", 4));
            ally.Set("_movement", movement);
            var more = Effect<ModifyActionPointEffect>(("_target", 1), ("_type", 1), ("_modifier", new ModifierImplementation(null, EModifierOperation.Add, 1)), ("_description", ""));
            game.Use(Action(more), user, game[1, 0]);
            Assert.Equal(2, ally.AttackPoints);

            ally.SetMovementPoints(0);
            ally.SetMovementActionPoints(0);
            ally.SetAttackPoints(0);
            game.Use(Action(Effect<RefillActionsEffect>(("_useTargetsQueue", false))), user, game[1, 0]);
            Assert.Equal((4, 1, 1), (ally.MovementPoints, ally.MovementActionPoints, ally.AttackPoints));

            var plain = Action();
            game.Use(plain, user, game[1, 0]);
            Assert.False(user.IsAvailable(plain));
            var again = Action(Effect<SetActionAvailableEffect>());
            game.Use(again, user, game[1, 0]);
            Assert.True(user.IsAvailable(again));
        }

        [Fact]
        public void OverrideAbilitiesEffect_SwapsAbilitiesUntilCleanPrepare()
        {
            var given = Deserializer.Load<Ability>();
            var own = Deserializer.Load<Ability>();
            user.Sheet.Set("_abilities", new List<Ability> { own });
            var effect = Effect<OverrideAbilitiesEffect>(("_toAdd", new List<Ability> { given }), ("_toCancel", new List<Ability> { own }));
            var action = Action(effect);

            var context = game.Use(action, user, game[1, 0]);
            Assert.True(user.HasAbility(given));
            Assert.False(user.HasAnyAbility(new[] { own }));
            PlayerLoop.Run(action.CancelPrepare(context));
            Assert.False(user.HasAbility(given));
            Assert.True(user.HasAbility(own));
        }
    }
}
