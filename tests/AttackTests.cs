using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Fx.Weapons;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools.Audio;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class AttackTests
    {
        static readonly Vector2Int[] Line = { Vector2Int.zero, Vector2Int.left, Vector2Int.right };
        static readonly Vector2Int[] Cross = { Vector2Int.zero, Vector2Int.left, Vector2Int.right, Vector2Int.up, Vector2Int.down };

        /// <summary>The attack assets as the engine loads them: damage 3 read from a characteristic, an optional area.</summary>
        internal class Kit
        {
            public readonly Characteristic Damage = Deserializer.Load<Characteristic>(("_defaultValue", 3));
            public readonly AttackManager Manager = Deserializer.Load<AttackManager>();
            public readonly AttackPostProcess PostProcess = Deserializer.Load<AttackPostProcess>();
            public readonly NodeListValue Override = Deserializer.Load<NodeListValue>();
            public readonly AttackFactory Factory;

            public Kit(params Vector2Int[] area)
            {
                var patron = area.Length > 0 ? Deserializer.Load<AoEPatron>(("_nodes", new List<Vector2Int>(area))) : null;
                Factory = Deserializer.Load<AttackFactory>(("_damage", Damage), ("_aoe", patron), ("_aoeComputer", Deserializer.Load<AoeComputer>()), ("_overrideAoeNodes", Override));
            }

            public T Effect<T>(params (string, object)[] fields) where T : SpecialActionEffect
            {
                var effect = Deserializer.Load<T>(("_attackFactory", Factory), ("_attackManager", Manager), ("_attackPostProcess", PostProcess));
                foreach (var (field, value) in fields) effect.Set(field, value);
                return effect;
            }
        }

        class Record : SpecialActionEffect
        {
            public int runs;
            public override EffectDescription GetDescription() => null;
            public override IEnumerator Run(SAContext context) { runs++; return CoroutineHelper.NoWait; }
            public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
        }

        class Dash : Record, IPathEffect
        {
            public void FillMoved(SAContext context, List<CharacterInstance> targets) => targets.Add(context.user);
        }

        static SpecialAction Act(SpecialActionTargetting step, params SpecialActionEffect[] effects) => Action(new[] { step }, effects);

        /// <summary>Listens to the hits while the action runs.</summary>
        static List<T> Hits<T>(System.Func<HitContext, T> read, System.Action run)
        {
            var hits = new List<T>();
            System.Action<HitContext> listener = hit => hits.Add(read(hit));
            AttackManager.ListenOnHit(listener, true);
            try { run(); }
            finally { AttackManager.ListenOnHit(listener, false); }
            return hits;
        }

        [Fact]
        public void OrientedAttackEffect_DamagesAndKillsInItsArea_AsPreviewed()
        {
            var game = new Game();
            var kit = new Kit(Line);
            var user = game.Unit("Marco", 2, 0);
            var hurt = game.Unit("Rebel", 2, 2, enemy: true, health: 5);
            var killed = game.Unit("Grunt", 1, 2, enemy: true, health: 3);
            var ally = game.Unit("Eri", 3, 2);

            var context = game.Use(Act(Distance(1, 2), kit.Effect<OrientedAttackEffect>()), user, game[2, 2]);

            Assert.Equal(3, context.previewedDamages[hurt]);
            Assert.True(context.IsPreviewedKilled(killed));
            Assert.False(context.previewedDamages.ContainsKey(ally));
            Assert.Equal(2, hurt.HP);
            Assert.False(killed.Alive);
            Assert.False(game.Map.HasPotentialTarget(game[1, 2]));
            Assert.Equal(10, ally.HP);
        }

        [Fact]
        public void AttackEffect_DealsNoDamageWithoutTarget_AndDummyAttacksOnlyShow()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Marco", 0, 0);
            var enemy = game.Unit("Rebel", 1, 0, enemy: true);
            var dummy = kit.Factory.CreateAttack(game.Map, user, user.CurrentNode, enemy.CurrentNode);

            PlayerLoop.Run(kit.Manager.SafeAttack(dummy));

            Assert.Equal(10, enemy.HP);
            Assert.Equal(0, dummy.CountTargetsKilledRecursive());
            game.Use(Act(Distance(1, 1), kit.Effect<AttackEffect>()), user, game[0, 1]);
            Assert.Equal(10, enemy.HP);
        }

        [Fact]
        public void FinalCrashAttackEffect_RunsItsBonusFromEnoughUnitsHit()
        {
            var game = new Game();
            var kit = new Kit(Line);
            var user = game.Unit("Marco", 2, 0);
            game.Unit("A", 1, 2, enemy: true);
            game.Unit("B", 2, 2, enemy: true);
            var bonus = ScriptableObject.CreateInstance<Record>();
            var crash = kit.Effect<FinalCrashAttackEffect>(("_bonusEffects", new List<SpecialActionEffect> { bonus }), ("_minimumUnitsHitForBonus", 3));

            game.Use(Act(Distance(1, 2), crash), user, game[2, 2]);
            Assert.Equal(0, bonus.runs);

            game.Unit("C", 3, 2, enemy: true);
            game.Use(Act(Distance(1, 2), crash), user, game[2, 2]);
            Assert.Equal(1, bonus.runs);
        }

        [Fact]
        public void KillerPoseAttackEffect_GivesTheBurstDuringTheAttackWhenItKillsEnough()
        {
            var game = new Game();
            var kit = new Kit(Line);
            var user = game.Unit("Marco", 2, 0);
            game.Unit("A", 1, 2, enemy: true, health: 3);
            game.Unit("B", 2, 2, enemy: true, health: 9);
            var burst = ScriptableObject.CreateInstance<Ability>();
            var audio = ScriptableObject.CreateInstance<AudioPlayer>();
            var sfx = ScriptableObject.CreateInstance<AudioEvent>();
            var pose = kit.Effect<KillerPoseAttackEffect>(("_overrideBurst", burst), ("_minimumUnitsKilledForBonus", 1), ("_audioPlayer", audio), ("_bonusSfx", sfx));

            var withBurst = Hits(hit => user.HasAbility(burst), () => game.Use(Act(Distance(1, 2), pose), user, game[2, 2]));

            Assert.Equal(new[] { true }, withBurst);
            Assert.Equal(new[] { sfx }, audio.Played);
            Assert.False(user.HasAbility(burst));
            pose.Set("_minimumUnitsKilledForBonus", 2);
            game.Use(Act(Distance(1, 2), pose), user, game[2, 2]);
            Assert.Single(audio.Played);
        }

        [Fact]
        public void PunchingTimeAttackEffect_GivesDodgeForEachUnitHit()
        {
            var game = new Game();
            var kit = new Kit(Line);
            var user = game.Unit("Marco", 2, 0);
            game.Unit("A", 1, 2, enemy: true);
            game.Unit("B", 2, 2, enemy: true);
            var adrenaline = Deserializer.Load<ApplyAdrenaline>(("_maxSurge", 10));

            game.Use(Act(Distance(1, 2), kit.Effect<PunchingTimeAttackEffect>(("_applyAdrenaline", adrenaline), ("_dodgeGain", 2))), user, game[2, 2]);

            Assert.Equal(4, user.Surge);
        }

        [Fact]
        public void SelfDestructAttackEffect_KillsTheUserUnlessItKillsEnough()
        {
            var game = new Game();
            var kit = new Kit(Cross);
            var user = game.Unit("Bot", 2, 2);
            game.Unit("A", 2, 3, enemy: true, health: 3);
            var adrenaline = Deserializer.Load<ApplyAdrenaline>(("_maxSurge", 10));
            var blast = kit.Effect<SelfDestructAttackEffect>(("_applyAdrenaline", adrenaline), ("_minimumUnitsKilledForBonus", 2));
            var self = Distance(0, 0);

            var context = game.Use(Act(self, blast), user, game[2, 2]);
            Assert.True(context.IsPreviewedKilled(user));
            Assert.False(user.Alive);
            Assert.DoesNotContain(user, game.Map.Entities);

            var survivor = game.Unit("Bot2", 0, 2);
            game.Unit("B", 0, 3, enemy: true, health: 3);
            game.Unit("C", 1, 2, enemy: true, health: 3);
            game.Use(Act(self, blast), survivor, game[0, 2]);
            Assert.True(survivor.Alive);
            Assert.Equal(3, survivor.Surge);
        }
    }
}
