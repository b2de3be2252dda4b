using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
            public readonly AttackManager Manager;
            public readonly AttackPostProcess PostProcess = Deserializer.Load<AttackPostProcess>();
            public readonly NodeListValue Override = Deserializer.Load<NodeListValue>();
            public readonly AttackFactory Factory;

            public Kit(params Vector2Int[] area)
            {
                var patron = area.Length > 0 ? Deserializer.Load<AoEPatron>(("_nodes", new List<Vector2Int>(area))) : null;
                Manager = Deserializer.Load<AttackManager>(("_damage", Damage));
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

        /// <summary>A private serialized struct of the effect, as the engine fills it.</summary>
        internal static object Box<T>(string type, params (string, object)[] fields)
        {
            var nested = typeof(T).GetNestedType(type, System.Reflection.BindingFlags.NonPublic);
            var box = System.Activator.CreateInstance(nested);
            foreach (var (field, value) in fields) nested.GetField(field).SetValue(box, value);
            return box;
        }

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

        [Fact]
        public void OverrideEffects_GiveTheAttackTheirAnimationAndFxUntilClean()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Rebel", 1, 0, enemy: true);
            var animOverride = ScriptableObject.CreateInstance<AttackAnimationOverrideContext>();
            var fxOverride = ScriptableObject.CreateInstance<WeaponFxSheetReference>();
            var fx = ScriptableObject.CreateInstance<WeaponFxSheet>();
            kit.Manager.Set("_animationOverride", animOverride).Set("_fxOverride", fxOverride);
            var action = Act(Distance(1, 1),
                Deserializer.Load<OverrideAttackAnimEffect>(("_overridenAnim", "uppercut"), ("_overrideAnimReference", animOverride)),
                Deserializer.Load<OverrideProjectileEffect>(("_overridenFx", fx), ("_overrideFxReference", fxOverride)),
                kit.Effect<AttackEffect>());

            var fired = Hits(hit => hit.Attack.Fx, () => game.Use(action, user, game[1, 0]));

            Assert.Equal(new[] { fx }, fired);
            Assert.Contains("uppercut", user.View.PlayedAnimations);
            Assert.False(animOverride.TryGet(user, out _));
            Assert.Null(fxOverride.Object);
        }

        [Fact]
        public void PlayAnimationOnHitTargetEffect_PlaysOnEachHitOfTheAction()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Rebel", 1, 0, enemy: true);
            var onHit = Deserializer.Load<PlayAnimationOnHitTargetEffect>(("_animation", "cheer"));

            game.Use(Act(Distance(1, 1), onHit, kit.Effect<AttackEffect>()), user, game[1, 0]);
            game.Use(Act(Distance(1, 1), kit.Effect<AttackEffect>()), user, game[1, 0]);

            Assert.Single(user.View.PlayedAnimations.FindAll(a => a == "cheer"));
        }

        [Fact]
        public void CoilBlastAttackEffect_BlastsAroundEveryLivingBot()
        {
            var game = new Game();
            var kit = new Kit(Cross);
            var bot = Deserializer.Load<CharacterSheet>(("_displayName", "Bot"), ("_maxHealth", 5));
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Bot1", 2, 2, sheet: bot);
            game.Unit("Bot2", 4, 0, sheet: bot);
            var nearFirst = game.Unit("A", 2, 3, enemy: true);
            var nearSecond = game.Unit("B", 4, 1, enemy: true);
            var far = game.Unit("C", 0, 4, enemy: true);
            var coil = kit.Effect<CoilBlastAttackEffect>(("_playerParty", (object)game.Players), ("_botSheets", new List<CharacterSheet> { bot }), ("_fx", new FxSortHandle { handle = new Fx.FxHandle(), config = new FxAnimationEffect.Config() }));

            game.Use(Act(Distance(1, 1), coil), user, game[1, 0]);

            Assert.Equal(new[] { 7, 7, 10 }, new[] { nearFirst.HP, nearSecond.HP, far.HP });
        }

        [Fact]
        public void GrenadeJugglesEffect_ThrowsToTheFirstTargetThenFromItToTheSecond()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Marco", 0, 0);
            var first = game.Unit("A", 2, 0, enemy: true);
            var second = game.Unit("B", 2, 2, enemy: true);
            object Throw() => Box<GrenadeJugglesEffect>("SAttack", ("fx", Deserializer.Load<FxAnimationEffect>(("_config", new FxAnimationEffect.Config()), ("_useFxHandle", true), ("_fxHandle", new Fx.FxHandle()))),
                ("anim", Deserializer.Load<PlayAnimationOnHitTargetEffect>()));
            var juggle = kit.Effect<GrenadeJugglesEffect>(("_attack1", Throw()), ("_attack2", Throw()), ("_framesBeforeAttack2", 2));
            var step = Distance(1, 2);

            var directions = Hits(hit => hit.Attack.Origin, () => game.Use(Action(new[] { step, Distance(1, 2, ("_usePreviousTargetAsOrigin", true)) }, new SpecialActionEffect[] { juggle }), user, game[2, 0], game[2, 2]));

            Assert.Equal(new[] { game[0, 0], game[2, 0] }, directions);
            Assert.Equal(new[] { 7, 7 }, new[] { first.HP, second.HP });
        }

        [Fact]
        public void EnemyChaserAttackEffect_HitsEveryQueuedTarget()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Marco", 0, 0);
            var first = game.Unit("A", 2, 0, enemy: true);
            var second = game.Unit("B", 0, 2, enemy: true);
            var between = game.Unit("C", 1, 1, enemy: true);
            var fxs = new List<Fx.FxHandle> { new Fx.FxHandle() };
            var chaser = kit.Effect<EnemyChaserAttackEffect>(("_overrideAoeNodes", kit.Override), ("_projectileFxs", fxs), ("_hitFxs", fxs),
                ("_fxConfig", new FxAnimationEffect.Config()), ("_fxOnTargetConfig", new FxAnimationEffect.Config()));

            game.Use(Action(new[] { Distance(2, 2), Distance(2, 2) }, new SpecialActionEffect[] { chaser }), user, game[2, 0], game[0, 2]);

            Assert.Equal(new[] { 7, 7, 10 }, new[] { first.HP, second.HP, between.HP });
            Assert.Empty(kit.Override.GetValue);
        }

        [Fact]
        public void ChainedAttacksTargetting_ReachesAlongShotLinesFromTheFirstTarget()
        {
            var game = new Game();
            var reach = Deserializer.Load<Characteristic>(("_defaultValue", 3));
            var lines = Deserializer.Load<RangeComputer>(("_maxRange", reach));
            ChainedAttacksTargetting Chain() => Deserializer.Load<ChainedAttacksTargetting>(("_rangeComputer", lines), ("_requiresTargetOnNode", true));
            var user = game.Unit("Marco", 0, 0);
            game.Unit("A", 2, 0, enemy: true);
            game.Unit("B", 2, 3, enemy: true);
            game.Unit("C", 1, 1, enemy: true);
            var action = Action(new SpecialActionTargetting[] { Chain(), Chain() }, new SpecialActionEffect[0]);

            var firstRange = game.Range(action, user);
            Assert.Contains(game[2, 0], firstRange);
            Assert.DoesNotContain(game[3, 0], firstRange);
            Assert.DoesNotContain(game[1, 1], firstRange);
            var second = game.Range(action, user, game[2, 0]);
            Assert.Contains(game[2, 3], second);
            Assert.DoesNotContain(game[1, 1], second);
            Assert.NotNull(game.Use(action, user, game[2, 0], game[2, 3]));
            Assert.Null(game.Use(action, user, game[2, 0], game[2, 2]));
        }

        [Fact]
        public void Ricochet_BouncesOnThreeSidesAndGivesTheTurnsAbility()
        {
            var game = new Game();
            var bounce = Deserializer.Load<Characteristic>(("_defaultValue", 2));
            var ricochet = Deserializer.Load<RicochetTargetting>(("_rangeComputer", Deserializer.Load<RangeComputer>()), ("_ricochetRange", bounce));
            var forward = ScriptableObject.CreateInstance<Ability>();
            var left = ScriptableObject.CreateInstance<Ability>();
            var right = ScriptableObject.CreateInstance<Ability>();
            var turns = Deserializer.Load<RicochetAbilityEffect>(("_ricochetForward", forward), ("_ricochetLeft", left), ("_ricochetRight", right));
            var user = game.Unit("Marco", 0, 2);
            var action = Action(new SpecialActionTargetting[] { Distance(2, 2, ("_crossShape", true)), ricochet }, new SpecialActionEffect[] { turns });

            var range = game.Range(action, user, game[2, 2]);
            Assert.Equal(new[] { game[3, 2], game[4, 2], game[2, 3], game[2, 4], game[2, 1], game[2, 0] }.OrderBy(n => n.ToString()), range.OrderBy(n => n.ToString()));

            game.Use(action, user, game[2, 2], game[2, 4]);
            Assert.Equal(new[] { false, true, false }, new[] { user.HasAbility(forward), user.HasAbility(left), user.HasAbility(right) });
            game.Use(action, user, game[2, 2], game[4, 2]);
            Assert.Equal(new[] { true, false, false }, new[] { user.HasAbility(forward), user.HasAbility(left), user.HasAbility(right) });
        }

        [Fact]
        public void SaContextExtensions_MarksTheAttacksOfAnActionThatMoves()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Rebel", 1, 0, enemy: true);

            var plain = Hits(hit => hit.Attack.IsPathAndAttackSpecialAction, () => game.Use(Act(Distance(1, 1), kit.Effect<AttackEffect>()), user, game[1, 0]));
            var moving = Hits(hit => hit.Attack.IsPathAndAttackSpecialAction, () => game.Use(Act(Distance(1, 1), ScriptableObject.CreateInstance<Dash>(), kit.Effect<AttackEffect>()), user, game[1, 0]));

            Assert.Equal(new[] { false }, plain);
            Assert.Equal(new[] { true }, moving);
        }

        [Fact]
        public void OverkillEffect_LeavesAnAfterImageAndItsStatusesOnAKill()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Leona", 0, 0);
            game.Unit("A", 2, 0, enemy: true, health: 3);
            var tough = game.Unit("B", 0, 2, enemy: true);
            var image = Deserializer.Load<CharacterSheet>(("_displayName", "Image"));
            var moon = ScriptableObject.CreateInstance<Status>();
            var light = ScriptableObject.CreateInstance<Status>();
            var overkill = kit.Effect<OverkillEffect>(("_afterImagePathPostProcessor", Deserializer.Load<AfterImagePathPostProcessor>(("_afterImageSheet", image))),
                ("_applyMoondrop", Deserializer.Load<ApplyStatus>(("_status", moon))), ("_applySolidLight", Deserializer.Load<ApplyStatus>(("_status", light))));

            game.Use(Act(Distance(2, 2), overkill), user, game[0, 2]);
            Assert.Equal(7, tough.HP);
            Assert.False(user.HasStatus(light));
            game.Use(Act(Distance(2, 2), overkill), user, game[2, 0]);

            Assert.True(game.Map.TryFindCharacterOnNode(game[2, 0], out var afterImage) && afterImage.Sheet == image);
            Assert.Equal(game[0, 0], user.CurrentNode);
            Assert.True(user.HasStatus(light));
            Assert.False(user.HasStatus(moon));
        }

        [Fact]
        public void FlareAttackEffect_StrikesAlongTheAfterImagesLinesThenItDiesUnlessEnoughDie()
        {
            var game = new Game();
            var kit = new Kit();
            var user = game.Unit("Leona", 0, 0);
            var image = game.Unit("Image", 2, 2);
            var a = game.Unit("A", 2, 4, enemy: true, health: 3);
            var b = game.Unit("B", 4, 2, enemy: true, health: 3);
            var lines = Deserializer.Load<RangeComputer>(("_maxRange", Deserializer.Load<Characteristic>(("_defaultValue", 2))));
            var flare = kit.Effect<FlareAttackEffect>(("_range", lines), ("_overrideAoeNodes", kit.Override));

            var context = game.Use(Act(Distance(4, 4), flare), user, game[2, 2]);

            Assert.True(context.IsPreviewedKilled(image));
            Assert.False(a.Alive || b.Alive || image.Alive);
            Assert.DoesNotContain(image, game.Map.Entities);
            Assert.Empty(kit.Override.GetValue);
        }

        [Fact]
        public void GermiStyleEffect_HitsTheEnemiesTargetedWithItsAbilityOnly()
        {
            var game = new Game();
            var kit = new Kit();
            var germi = ScriptableObject.CreateInstance<Ability>();
            var user = game.Unit("Marco", 0, 0);
            var enemy = game.Unit("A", 1, 0, enemy: true);
            var action = Act(Distance(1, 1), kit.Effect<GermiStyleEffect>(("_germiStyle", germi)));

            var without = Hits(hit => hit.Targets.Count, () => game.Use(action, user, game[1, 0]));
            user.AddAbility(germi);
            var with = Hits(hit => hit.Targets[0], () => game.Use(action, user, game[1, 0]));

            Assert.Empty(without);
            Assert.Equal(new[] { enemy }, with);
            Assert.Equal(10, enemy.HP);
        }

        [Fact]
        public void PerpetualActionEffect_AttacksWhatTheTargetedAllyCanShoot()
        {
            var game = new Game();
            var kit = new Kit();
            var perpetual = ScriptableObject.CreateInstance<Ability>();
            var user = game.Unit("Clark", 0, 0);
            game.Unit("Ralf", 2, 0);
            var near = game.Unit("A", 2, 2, enemy: true);
            var far = game.Unit("B", 2, 4, enemy: true);
            var lines = Deserializer.Load<RangeComputer>(("_maxRange", Deserializer.Load<Characteristic>(("_defaultValue", 4))), ("_overObstacle", true));
            var action = Act(Distance(2, 2), kit.Effect<PerpetualActionEffect>(("_perpetualAction", perpetual), ("_playerParty", game.Players), ("_range", lines)));

            game.Use(action, user, game[2, 0]);
            Assert.Equal(10, near.HP);
            user.AddAbility(perpetual);
            game.Use(action, user, game[2, 0]);

            Assert.Equal(new[] { 7, 10 }, new[] { near.HP, far.HP });
        }

        [Fact]
        public void LightSpeedAttackEffect_StrikesWithItsAfterImagesThenEveryoneReturns()
        {
            var game = new Game();
            var kit = new Kit();
            var sheet = Deserializer.Load<CharacterSheet>(("_displayName", "Image"));
            var user = game.Unit("Leona", 0, 0);
            var image = game.Unit("Image", 4, 4, sheet: sheet);
            var enemy = game.Unit("A", 2, 0, enemy: true);
            object Anims(string name) => Box<LightSpeedAttackEffect>("SAnims", ("start", name + "Start"), ("attacks", new List<string> { name + "Hit" }), ("stop", name + "Stop"));
            var speed = kit.Effect<LightSpeedAttackEffect>(("_leonaAnims", Anims("leona")), ("_afterImageAnims", Anims("image")), ("_playerParty", game.Players), ("_afterImage", sheet));

            game.Use(Act(Distance(2, 2), speed), user, game[2, 0]);

            Assert.Equal(7, enemy.HP);
            Assert.Contains("imageHit", image.View.PlayedAnimations);
            Assert.Equal(new[] { game[0, 0].ElevatedPosition, game[4, 4].ElevatedPosition }, new[] { user.transform.position, image.transform.position });
        }

        [Fact]
        public void AirStrikeAnimationEffect_PlaysThroughItsViewAndHitsEachNodeOnce()
        {
            var game = new Game();
            var kit = new Kit(Cross);
            var user = game.Unit("Marco", 0, 0);
            var effect = ScriptableObject.CreateInstance<AirStrikeAnimationEffect>();
            var action = Act(Distance(2, 2), effect, kit.Effect<AttackEffect>());
            Assert.NotNull(game.Use(action, user, game[2, 0]));

            var curve = new Values.CurveValueRef().Set("_constant", new AnimationCurve());
            var smallHits = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(AirStrikeAnimationView).GetNestedType("Fxs", System.Reflection.BindingFlags.NonPublic)));
            smallHits.Add(Box<AirStrikeAnimationView>("Fxs", ("fxs", new List<Fx.FxHandle> { new Fx.FxHandle() })));
            T Part<T>() where T : Component, new() => new GameObject().AddComponent<T>();
            var scene = new GameObject("AirStrike");
            scene.SetActive(false);
            scene.AddComponent<AirStrikeAnimationView>().Set("_animationEffect", effect).Set("_attackFactory", kit.Factory).Set("_flow", game.Flow)
                .Set("_animRoot", Part<Transform>()).Set("_bombRoot", Part<Transform>()).Set("_plane", Part<Fx.CharacterAnimPlayer>()).Set("_planeAnim", new Fx.FxHandle())
                .Set("_trailFx", Part<Fx.CharacterAnimPlayer>()).Set("_trailAnim", new Fx.FxHandle()).Set("_bombRotationCurve", curve).Set("_bombHorizontalOffsetCurve", curve)
                .Set("_bombMainHits", new List<Fx.FxHandle> { new Fx.FxHandle() }).Set("_randomizedBombSmallHits", smallHits).Set("_blackScreen", Part<SpriteRenderer>());
            scene.SetActive(true);

            game.Use(action, user, game[0, 2]);
            Assert.Equal(game[0, 2].ElevatedPosition, game.Flow.Camera.Focus);
            var hit = new List<Pathfinding.Node>();
            PlayerLoop.Run(effect.Run(new List<Pathfinding.Node> { game[0, 0], game[1, 0], game[2, 0] }, hit.Add));
            Assert.Equal(new[] { game[1, 0] }, hit.GetRange(0, 1));
            Assert.Equal(3, hit.Distinct().Count());
        }
    }
}
