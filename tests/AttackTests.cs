using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class AttackTests
    {
        /// <summary>The attack assets as the engine loads them: damage read from a characteristic (3 by default), an optional area.</summary>
        internal class Kit
        {
            public readonly Characteristic Damage = Deserializer.Load<Characteristic>(("_defaultValue", 3));
            public readonly AttackManager Manager = Deserializer.Load<AttackManager>();
            public readonly AttackPostProcess PostProcess = Deserializer.Load<AttackPostProcess>();
            public readonly AttackFactory Factory;

            public Kit(params Vector2Int[] area)
            {
                var patron = Deserializer.Load<AoEPatron>(("_nodes", new List<Vector2Int>(area)));
                Factory = Deserializer.Load<AttackFactory>(("_damage", Damage), ("_aoe", patron), ("_aoeComputer", Deserializer.Load<AoeComputer>()));
            }

            public T Effect<T>(params (string, object)[] fields) where T : AttackEffect
            {
                var effect = Deserializer.Load<T>(("_attackFactory", Factory), ("_attackManager", Manager), ("_attackPostProcess", PostProcess));
                foreach (var (field, value) in fields) effect.Set(field, value);
                return effect;
            }
        }

        [Fact]
        public void OrientedAttackEffect_DamagesAndKillsInItsArea()
        {
            var game = new Game();
            var kit = new Kit(Vector2Int.zero, Vector2Int.left, Vector2Int.right);
            var user = game.Unit("Marco", 2, 0);
            var hurt = game.Unit("Rebel", 2, 2, enemy: true, health: 5);
            var killed = game.Unit("Grunt", 1, 2, enemy: true, health: 3);
            var ally = game.Unit("Eri", 3, 2);
            var action = Action(new[] { Distance(1, 2) }, new SpecialActionEffect[] { kit.Effect<OrientedAttackEffect>() });

            game.Use(action, user, game[2, 2]);

            Assert.Equal(2, hurt.HP);
            Assert.False(killed.Alive);
            Assert.False(game.Map.HasPotentialTarget(game[1, 2]));
            Assert.Equal(10, ally.HP);
        }
    }
}
