/*
 * Tests how each attack effect deals damage, previews its hits, grants bonuses and cleans up after
 * an action. Kit loads one shared damage characteristic (default 3) with the attack manager,
 * post-process and factory that read it, and hands each effect those assets. Game places units on
 * a grid and uses, aims or ranges special actions built by SpecialActionTests.Action. Most
 * assertions trace plain HP: foes start at 10 unless given less, and each hit with the default
 * damage takes 3. Hits collects what is read from each hit while an action runs, through the
 * AttackManager's static hit listener.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Fx;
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
        /// <summary>
        /// Area shapes given as offsets around the hit tile. Line adds the tiles left and right,
        /// and Cross adds those above and below as well.
        /// </summary>
        static readonly Vector2Int[] Line = { Vector2Int.zero, Vector2Int.left, Vector2Int.right };
        static readonly Vector2Int[] Cross = { Vector2Int.zero, Vector2Int.left, Vector2Int.right, Vector2Int.up, Vector2Int.down };

        /// <summary>The attack assets as the engine loads them: damage 3 read from a characteristic, an optional area.</summary>
        internal class Kit
        {
            /// <summary>
            /// Every attack in a kit reads this characteristic, so modifiers added for it on a unit
            /// or weapon change the damage all of the kit's effects deal.
            /// </summary>
            public readonly Characteristic Damage = Load<Characteristic>(("_defaultValue", 3));
            public readonly AttackManager Manager;
            public readonly AttackPostProcess PostProcess = Load<AttackPostProcess>();
            public readonly NodeListValue Override = Load<NodeListValue>();
            public readonly AttackFactory Factory;

            public Kit(params Vector2Int[] area)
            {
                // With no offsets the patron is null. The factory then gets no area, and an attack
                // hits only its target tile, as the single-target tests rely on.
                var patron = area.Length > 0 ? Load<AoEPatron>(("_nodes", new List<Vector2Int>(area))) : null;
                Manager = Load<AttackManager>(("_damage", Damage));
                Factory = Load<AttackFactory>(("_damage", Damage), ("_aoe", patron), ("_aoeComputer", Load<AoeComputer>()), ("_overrideAoeNodes", Override));
            }

            public T Effect<T>(params (string, object)[] fields) where T : SpecialActionEffect
            {
                // Extra fields are set after the kit's three assets, so a test may also replace
                // one of them by name.
                var effect = Load<T>(("_attackFactory", Factory), ("_attackManager", Manager), ("_attackPostProcess", PostProcess));
                foreach (var (field, value) in fields) effect.Set(field, value);
                return effect;
            }
        }

        /// <summary>
        /// An effect that only counts how often it runs, used to see whether a bonus list was
        /// triggered.
        /// </summary>
        class Record : SpecialActionEffect
        {
            public int runs;
            public override EffectDescription GetDescription() => null;
            public override IEnumerator Run(SAContext context) { runs++; return CoroutineHelper.NoWait; }
            public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
        }

        /// <summary>
        /// Implementing IPathEffect is all that makes an action count as one that moves the user.
        /// FillMoved adds no targets.
        /// </summary>
        class Dash : Record, IPathEffect
        {
            public void FillMoved(SAContext context, List<CharacterInstance> targets) { }
        }

        static SpecialAction Act(SpecialActionTargetting step, params SpecialActionEffect[] effects) => Action(new[] { step }, effects);
        static T New<T>() where T : ScriptableObject => ScriptableObject.CreateInstance<T>();
        static T Load<T>(params (string, object)[] fields) where T : ScriptableObject => Deserializer.Load<T>(fields);
        /// <summary>
        /// Foes are enemies with 10 HP unless given less. Row gives A 3 HP so a single 3-damage hit
        /// kills it.
        /// </summary>
        static CharacterInstance Foe(Game g, int x, int y, int health = 10) => g.Unit("Raider", x, y, enemy: true, health: health);
        static FxAnimationEffect.Config Cfg() => new FxAnimationEffect.Config();
        static Characteristic Value(int value) => Load<Characteristic>(("_defaultValue", value));
        /// <summary>
        /// Surge gain is capped at 10, above anything these tests reach.
        /// </summary>
        static ApplyAdrenaline Surge() => Load<ApplyAdrenaline>(("_maxSurge", 10));
        static int[] HP(params CharacterInstance[] units) => units.Select(u => u.HP).ToArray();

        /// <summary>Arms the unit with a weapon of 5 ammo that spends 2 an attack.</summary>
        internal static WeaponInstance Gun(CharacterInstance unit)
        {
            // With 5 ammo and 2 spent per attack, one attack leaves 3.
            var gun = new GameObject("Gun").AddComponent<WeaponInstance>().Set("_maxAmmo", 5).Set("_ammoPerAttack", 2);
            unit.Set("_weapons", new List<WeaponInstance> { gun });
            return gun;
        }

        /// <summary>Marco at (2, 0); on row 2 the enemies A (3 HP) at (1, 2) and B (5 HP) at (2, 2), and his ally Ann at (3, 2).</summary>
        static Game Row(out CharacterInstance user, out CharacterInstance[] units)
        {
            var g = new Game();
            user = g.Unit("Marco", 2, 0, actions: 2);
            units = new[] { Foe(g, 1, 2, 3), Foe(g, 2, 2, 5), g.Unit("Ann", 3, 2) };
            return g;
        }

        /// <summary>
        /// Distance(1, 2) comes from SpecialActionTests. From Marco at (2, 0) it reaches B's tile
        /// (2, 2), which is the target of every strike.
        /// </summary>
        static SAContext Strike(Game g, CharacterInstance user, params SpecialActionEffect[] effects) => g.Use(Act(Distance(1, 2), effects), user, g[2, 2]);


        /// <summary>What is read of each hit while the action runs.</summary>
        static List<T> Hits<T>(System.Func<HitContext, T> read, System.Action run)
        {
            var hits = new List<T>();
            System.Action<HitContext> listener = hit => hits.Add(read(hit));
            // The listener is static on AttackManager. Removing it in finally keeps a failing
            // action from leaving it registered for later tests.
            AttackManager.ListenOnHit(listener, true);
            try { run(); }
            finally { AttackManager.ListenOnHit(listener, false); }
            return hits;
        }

        [Fact]
        public void Attacks_TakeTheModifiersOfTheAttackerAndItsWeapon_AndUseUpTheirCharges()
        {
            var g = new Game();
            var kit = new Kit(Vector2Int.zero);
            // Three actions allow the three strikes below.
            var user = g.Unit("Marco", 2, 0, actions: 3);
            var foe = Foe(g, 2, 2, 20);
            Modifiers Plus(int value) => Load<Modifiers>(("_modifiers", new List<ModifierImplementation> { new ModifierImplementation(kit.Damage, ModifierImplementation.EModifierOperation.Add, value) }));
            // The attacker's +1 is charged on attacks it performs. The foe's +5 is on its own
            // damage value and is charged when it is attacked.
            user.AddModifiers(Plus(1), EChargeType.AttackPerformed);
            foe.AddModifiers(Plus(5), EChargeType.AttackReceived);

            Strike(g, user, kit.Effect<OrientedAttackEffect>());
            Strike(g, user, kit.Effect<OrientedAttackEffect>());
            // Trace of the two hits. The first deals 3 + 1 = 4 and uses up the attacker's charge.
            // The second deals the plain 3. The foe's +5 is spent without adding to the damage
            // taken, as the next line shows.
            Assert.Equal(20 - 4 - 3, foe.HP);
            Assert.Equal(3, foe.GetCharacteristicValue(kit.Damage));

            // What the weapon in hand is given adds to the attack too.
            Gun(user).AddModifiers(Plus(2), true);
            Strike(g, user, kit.Effect<OrientedAttackEffect>());
            // The weapon's +2 makes the third hit 3 + 2 = 5, so HP falls from 13 to 8.
            Assert.Equal(20 - 4 - 3 - 5, foe.HP);
        }

        [Fact]
        public void OrientedAttack_HitsItsAreaAsPreviewed()
        {
            var g = Row(out var user, out var u);
            var gun = Gun(user);
            var context = g.Aim(Act(Distance(1, 2), new Kit(Line).Effect<OrientedAttackEffect>()), user, g[2, 2]);

            // Line around (2, 2) covers A at (1, 2), B and Ann at (3, 2). Only the two enemies get
            // a previewed 3.
            Assert.Equal(new[] { 3, 3 }, new[] { context.previewedDamages[u[0]], context.previewedDamages[u[1]] });
            Assert.Equal(new[] { 3, 5, 10 }, HP(u));
            PlayerLoop.Run(g.Flow.PerformSpecialAction(context));
            // A drops from 3 to 0 and B from 5 to 2. Ann stays at 10 although she stands in the
            // area.
            Assert.Equal(new[] { 0, 2, 10 }, HP(u));
            Assert.Equal(3, gun.CurrentAmmo);
        }

        [Fact]
        public void FinalCrash_BonusFromEnoughUnitsHit()
        {
            var g = Row(out var user, out _);
            var bonus = New<Record>();
            var crash = new Kit(Line).Effect<FinalCrashAttackEffect>(("_bonusEffects", new List<SpecialActionEffect> { bonus }));

            // The first strike hits A and B, which is below the asset's default minimum for the
            // bonus.
            Strike(g, user, crash);
            Assert.Equal(0, bonus.runs);
            // Set changes the same effect instance. In the second strike A is already dead, and
            // hitting B alone now meets the minimum of 1.
            Strike(g, user, crash.Set("_minimumUnitsHitForBonus", 1));
            Assert.Equal(1, bonus.runs);
        }

        [Fact]
        public void KillerPose_BurstDuringTheAttackWhenItKillsEnough()
        {
            var g = Row(out var user, out _);
            var (burst, audio, sfx) = (New<Ability>(), New<AudioPlayer>(), New<AudioEvent>());
            var pose = new Kit(Line).Effect<KillerPoseAttackEffect>(("_overrideBurst", burst), ("_minimumUnitsKilledForBonus", 1), ("_audioPlayer", audio), ("_bonusSfx", sfx));

            // The burst ability is read during the hit, so it has to be granted before the hit
            // resolves. The first strike kills A, which meets the minimum of 1, and plays the
            // bonus sound once.
            Assert.Equal(new[] { true }, Hits(hit => user.HasAbility(burst), () => Strike(g, user, pose)));
            Assert.Equal(new[] { sfx }, audio.Played);
            // In this strike only B is hit, and its kill (2 HP less 3) is one, short of the
            // minimum of 2.
            Assert.Equal(new[] { false }, Hits(hit => user.HasAbility(burst), () => Strike(g, user, pose.Set("_minimumUnitsKilledForBonus", 2))));
        }

        [Fact]
        public void PunchingTime_DodgeForEachUnitHit()
        {
            var g = Row(out var user, out _);
            Strike(g, user, new Kit(Line).Effect<PunchingTimeAttackEffect>(("_applyAdrenaline", Surge()), ("_dodgeGain", 2)));
            // Two enemies are hit, at 2 dodge each, giving 4. Ann in the area does not count.
            Assert.Equal(4, user.Surge);
        }

        [Fact]
        public void SelfDestruct_KillsTheUserUnlessItKillsEnough()
        {
            var g = new Game();
            var user = g.Unit("Bot", 2, 2);
            Foe(g, 2, 3, 3);
            // Distance(0, 0) targets the user's own tile, and Cross spreads the blast to the four
            // neighbours.
            var blast = Act(Distance(0, 0), new Kit(Cross).Effect<SelfDestructAttackEffect>(("_applyAdrenaline", Surge())));

            // One neighbour foe is not enough, so the preview already shows the user dying.
            var context = g.Aim(blast, user, g[2, 2]);
            Assert.True(context.IsPreviewedKilled(user));
            PlayerLoop.Run(g.Flow.PerformSpecialAction(context));
            Assert.False(user.Alive);
            var survivor = g.Unit("Bot2", 0, 2);
            Foe(g, 0, 3, 3);
            Foe(g, 1, 2, 3);
            // Around (0, 2), the foes at (0, 3) and (1, 2) both die from 3 damage. Two kills spare
            // the user.
            g.Use(blast, survivor, g[0, 2]);
            Assert.True(survivor.Alive);
            Assert.Equal(3, survivor.Surge);
        }

        [Fact]
        public void OverrideAnimAndProjectile_LastUntilClean()
        {
            var g = Row(out var user, out _);
            var kit = new Kit();
            var (anim, fxRef, fx) = (New<AttackAnimationOverrideContext>(), New<WeaponFxSheetReference>(), New<WeaponFxSheet>());
            kit.Manager.Set("_animationOverride", anim).Set("_fxOverride", fxRef);

            // The override effects run before the kit's attack, so the one hit is made with the
            // overridden fx, and the animation played is the overridden one.
            Assert.Equal(new[] { fx }, Hits(hit => hit.Attack.Fx, () => Strike(g, user, Load<OverrideAttackAnimEffect>(("_overridenAnim", "uppercut"), ("_overrideAnimReference", anim)),
                Load<OverrideProjectileEffect>(("_overridenFx", fx), ("_overrideFxReference", fxRef)), kit.Effect<AttackEffect>())));
            Assert.Contains("uppercut", user.View.PlayedAnimations);
            // Once the action has cleaned up, neither override is registered any more.
            Assert.True(!anim.TryGet(user, out _) && fxRef.Object == null);
        }

        [Fact]
        public void PlayAnimationOnHitTarget_PlaysOnTheActionsHits()
        {
            var g = Row(out var user, out _);
            var kit = new Kit();
            Strike(g, user, Load<PlayAnimationOnHitTargetEffect>(("_animation", "cheer")), kit.Effect<AttackEffect>());
            Strike(g, user, kit.Effect<AttackEffect>());
            // Only the first strike includes the animation effect. It plays "cheer" once and does
            // not carry over into the second strike's attack.
            Assert.Single(user.View.PlayedAnimations.FindAll(a => a == "cheer"));
        }

        [Fact]
        public void SaContextExtensions_MarksTheAttacksOfAnActionThatMoves()
        {
            var g = Row(out var user, out _);
            var kit = new Kit();
            Assert.Equal(new[] { false }, Hits(hit => hit.Attack.IsPathAndAttackSpecialAction, () => Strike(g, user, kit.Effect<AttackEffect>())));
            Assert.Equal(new[] { true }, Hits(hit => hit.Attack.IsPathAndAttackSpecialAction, () => Strike(g, user, New<Dash>(), kit.Effect<AttackEffect>())));
        }

        [Fact]
        public void GermiStyle_HitsWithItsAbilityOnly()
        {
            var g = Row(out var user, out var u);
            var germi = New<Ability>();
            var effect = new Kit().Effect<GermiStyleEffect>(("_germiStyle", germi));

            // Without the ability, the effect makes no hit at all.
            Assert.Empty(Hits(hit => hit, () => Strike(g, user, effect)));
            user.AddAbility(germi);
            Assert.Equal(new[] { u[1] }, Hits(hit => hit.Targets[0], () => Strike(g, user, effect)));
            // B takes the usual 3, from 5 to 2.
            Assert.Equal(2, u[1].HP);
        }

        [Fact]
        public void CoilBlast_BlastsAroundEveryLivingBot()
        {
            var g = new Game();
            var bot = Load<CharacterSheet>(("_maxHealth", 5));
            var user = g.Unit("Marco", 0, 0);
            g.Unit("Bot1", 2, 2, sheet: bot);
            g.Unit("Bot2", 4, 0, sheet: bot);
            var enemies = new[] { Foe(g, 2, 3), Foe(g, 4, 1), Foe(g, 0, 4) };

            // Cross is laid around each living unit built from the bot sheet. That covers (2, 3)
            // next to Bot1 and (4, 1) next to Bot2, but not (0, 4). The target (1, 0) itself holds
            // no enemy.
            g.Use(Act(Distance(1, 1), new Kit(Cross).Effect<CoilBlastAttackEffect>(("_playerParty", g.Players), ("_botSheets", new List<CharacterSheet> { bot }),
                ("_fx", new FxSortHandle { handle = new FxHandle(), config = Cfg() }))), user, g[1, 0]);
            Assert.Equal(new[] { 7, 7, 10 }, HP(enemies));
        }

        [Fact]
        public void GrenadeJuggles_ThrowsToTheFirstTargetThenFromIt()
        {
            var g = new Game();
            var user = g.Unit("Marco", 0, 0, actions: 2);
            var enemies = new[] { Foe(g, 2, 0), Foe(g, 2, 2) };
            object Throw() => Game.Nested<GrenadeJugglesEffect>("SAttack", ("anim", New<PlayAnimationOnHitTargetEffect>()),
                ("fx", Load<FxAnimationEffect>(("_config", Cfg()), ("_useFxHandle", true), ("_fxHandle", new FxHandle()))));
            var juggle = new Kit().Effect<GrenadeJugglesEffect>(("_attack1", Throw()), ("_attack2", Throw()));
            var action = Action(new[] { Distance(1, 2), Distance(1, 2, ("_usePreviousTargetAsOrigin", true)) }, new SpecialActionEffect[] { juggle });

            // The first throw starts at the user and lands on (2, 0). The second starts from that
            // first target and lands on (2, 2).
            Assert.Equal(new[] { g[0, 0], g[2, 0] }, Hits(hit => hit.Attack.Origin, () => g.Use(action, user, g[2, 0], g[2, 2])));
            Assert.Equal(new[] { 7, 7 }, HP(enemies));
            // With the same target twice there is a single throw.
            g.Use(Action(new[] { Distance(1, 2), Distance(0, 0, ("_usePreviousTargetAsOrigin", true)) }, new SpecialActionEffect[] { juggle }), user, g[2, 0], g[2, 0]);
            // Only the first enemy is hit again, from 7 to 4. The second stays at 7 and the user
            // is untouched.
            Assert.Equal(new[] { 4, 7, 10 }, HP(enemies[0], enemies[1], user));
        }

        [Fact]
        public void EnemyChaser_HitsEveryQueuedTarget()
        {
            var g = new Game();
            var kit = new Kit();
            var user = g.Unit("Marco", 0, 0);
            var enemies = new[] { Foe(g, 2, 0), Foe(g, 0, 2), Foe(g, 1, 1) };
            var fxs = new List<FxHandle> { new FxHandle() };
            // The chaser is given the kit's own override node list, the one the factory reads for
            // its area.
            var chaser = kit.Effect<EnemyChaserAttackEffect>(("_overrideAoeNodes", kit.Override), ("_projectileFxs", fxs), ("_hitFxs", fxs),
                ("_fxConfig", Cfg()), ("_fxOnTargetConfig", Cfg()));

            g.Use(Action(new[] { Distance(2, 2), Distance(2, 2) }, new SpecialActionEffect[] { chaser }), user, g[2, 0], g[0, 2]);
            // Both queued targets take 3. The foe at (1, 1), which was never targeted, stays at
            // 10.
            Assert.Equal(new[] { 7, 7, 10 }, HP(enemies));
        }

        [Fact]
        public void ChainedAttacksTargetting_ShotLinesFromTheFirstTarget()
        {
            var g = new Game();
            var lines = Load<RangeComputer>(("_maxRange", Value(3)));
            ChainedAttacksTargetting Chain() => Load<ChainedAttacksTargetting>(("_rangeComputer", lines), ("_requiresTargetOnNode", true));
            var user = g.Unit("Marco", 0, 0);
            Foe(g, 2, 0);
            Foe(g, 2, 3);
            Foe(g, 1, 1);
            var action = Action(new SpecialActionTargetting[] { Chain(), Chain() }, new SpecialActionEffect[0]);

            // Tile (3, 0) holds no unit, and _requiresTargetOnNode keeps it out of the first
            // step's range.
            Assert.DoesNotContain(g[3, 0], g.Range(action, user));
            // The second step's lines start at the first target (2, 0), so the foe three tiles
            // away at (2, 3) is reachable.
            Assert.Contains(g[2, 3], g.Range(action, user, g[2, 0]));
            // Tile (2, 2) holds no unit, so the second target is invalid and the action cannot be
            // used.
            Assert.Null(g.Use(action, user, g[2, 0], g[2, 2]));

            // With a weapon that hits a wider area, a tile is valid when that area hits a unit.
            SpecialAction Wide() => Action(new SpecialActionTargetting[] { Chain().Set("_aoeComputer", New<AoeComputer>()) }, new SpecialActionEffect[0]);
            Assert.Null(g.Use(Wide(), user, g[0, 1]));
            Gun(user).Set("_sheet", Load<WeaponSheet>(("_aoe", Load<AoEPatron>(("_nodes", new List<Vector2Int>(Cross))))));
            // With the weapon's Cross area, aiming at (0, 1) reaches the foe at (1, 1), so the
            // empty tile becomes a valid target.
            Assert.NotNull(g.Use(Wide(), user, g[0, 1]));
        }

        [Fact]
        public void Ricochet_BouncesOnThreeSidesAndGivesTheTurnsAbility()
        {
            var g = new Game();
            var ricochet = Load<RicochetTargetting>(("_rangeComputer", New<RangeComputer>()), ("_ricochetRange", Value(2)));
            var turn = new[] { New<Ability>(), New<Ability>(), New<Ability>() };
            var effect = Load<RicochetAbilityEffect>(("_ricochetForward", turn[0]), ("_ricochetLeft", turn[1]), ("_ricochetRight", turn[2]));
            var user = g.Unit("Marco", 0, 2);
            var action = Action(new SpecialActionTargetting[] { Distance(2, 2, ("_crossShape", true)), ricochet }, new SpecialActionEffect[] { effect });

            var range = g.Range(action, user, g[2, 2]);
            // From (2, 2) the bounce reaches two tiles ahead and two to each side, which makes 6
            // tiles. The tile back toward the user, (1, 2), is not one of them.
            Assert.True(range.Count == 6 && range.Contains(g[4, 2]) && range.Contains(g[2, 0]) && !range.Contains(g[1, 2]));
            var context = g.Aim(action, user, g[2, 2], g[2, 4]);
            // Aiming at (2, 4) grants the _ricochetLeft ability while aiming, before the action
            // runs.
            Assert.Equal(new[] { false, true, false }, turn.Select(user.HasAbility));
            PlayerLoop.Run(g.Flow.PerformSpecialAction(context));
            // Running the action removes whichever ricochet ability was granted.
            Assert.DoesNotContain(true, turn.Select(user.HasAbility));
        }

        [Fact]
        public void Overkill_AfterImageAndStatusesOnAKill()
        {
            var g = new Game();
            var user = g.Unit("Leona", 0, 0);
            // The foe's 3 HP means the 3-damage hit kills it, which is what triggers the
            // after-image and statuses.
            Foe(g, 2, 0, 3);
            var (image, moon, light) = (New<CharacterSheet>(), New<Status>(), New<Status>());
            var overkill = Act(Distance(2, 2), new Kit().Effect<OverkillEffect>(("_afterImagePathPostProcessor", Load<AfterImagePathPostProcessor>(("_afterImageSheet", image))),
                ("_applyMoondrop", Load<ApplyStatus>(("_status", moon))), ("_applySolidLight", Load<ApplyStatus>(("_status", light)))));

            g.Use(overkill, user, g[2, 0]);
            Assert.True(g.Map.TryFindCharacterOnNode(g[2, 0], out var afterImage) && afterImage.Sheet == image);
            // On this kill Solid Light is applied and Moondrop is not.
            Assert.Equal(new[] { true, false }, new[] { user.HasStatus(light), user.HasStatus(moon) });
        }

        [Fact]
        public void Flare_StrikesFromTheAfterImageThatDiesUnlessEnoughDie()
        {
            var g = new Game();
            var kit = new Kit();
            var user = g.Unit("Leona", 0, 0, actions: 2);
            var image = g.Unit("Image", 2, 2);
            // Each foe has 3 HP and stands two tiles from the after-image at (2, 2), inside the
            // flare's range of 2.
            var enemies = new[] { Foe(g, 2, 4, 3), Foe(g, 4, 2, 3) };
            var flare = kit.Effect<FlareAttackEffect>(("_range", Load<RangeComputer>(("_maxRange", Value(2)))), ("_overrideAoeNodes", kit.Override));

            var context = g.Aim(Act(Distance(4, 4), flare), user, g[2, 2]);
            // The preview already shows the after-image unit dying in the strike.
            Assert.True(context.IsPreviewedKilled(image));
            PlayerLoop.Run(g.Flow.PerformSpecialAction(context));
            Assert.Equal(new[] { 0, 0, 0 }, HP(enemies[0], enemies[1], image));
            // With no after-image on the tile, the strike still runs to its end.
            Assert.True(g.Use(Act(Distance(4, 4), flare), user, g[4, 0]).hasBeenRun);
        }

        [Fact]
        public void PerpetualAction_AttacksWhatTheTargetedAllyCanShoot()
        {
            var g = new Game();
            var perpetual = New<Ability>();
            var user = g.Unit("Clark", 0, 0);
            g.Unit("Ralf", 2, 0);
            var enemies = new[] { Foe(g, 2, 2), Foe(g, 2, 4) };
            var action = Act(Distance(2, 2), new Kit().Effect<PerpetualActionEffect>(("_perpetualAction", perpetual), ("_playerParty", g.Players), ("_range", Load<RangeComputer>(("_maxRange", Value(4)), ("_overObstacle", true)))));

            // The user must have the perpetual ability for the effect to attack.
            user.AddAbility(perpetual);
            var context = g.Aim(action, user, g[2, 0]);
            // Targeting the ally at (2, 0) previews 3 damage on the foe at (2, 2).
            Assert.Equal(3, context.previewedDamages[enemies[0]]);
            PlayerLoop.Run(g.Flow.PerformSpecialAction(context));
            // Only the nearer foe is hit. The one at (2, 4) keeps its 10 HP.
            Assert.Equal(new[] { 7, 10 }, HP(enemies));
        }

        [Fact]
        public void LightSpeed_StrikesWithItsAfterImagesThenAllReturn()
        {
            var g = new Game();
            var sheet = New<CharacterSheet>();
            var user = g.Unit("Leona", 0, 0);
            var image = g.Unit("Image", 4, 4, sheet: sheet);
            var enemy = Foe(g, 2, 0);
            object Anims(string name) => Game.Nested<LightSpeedAttackEffect>("SAnims", ("start", name), ("attacks", new List<string> { name + "Hit" }), ("stop", name));

            g.Use(Act(Distance(2, 2), new Kit().Effect<LightSpeedAttackEffect>(("_leonaAnims", Anims("leona")), ("_afterImageAnims", Anims("image")), ("_playerParty", g.Players), ("_afterImage", sheet))), user, g[2, 0]);
            Assert.Equal(7, enemy.HP);
            // After the strike, both Leona and the after-image are placed back on the elevated
            // positions of their own nodes.
            Assert.Equal(new[] { g[0, 0].ElevatedPosition, g[4, 4].ElevatedPosition }, new[] { user.transform.position, image.transform.position });
        }

        [Fact]
        public void AirStrikeAnimation_PlaysThroughTheRegisteredView()
        {
            var g = new Game();
            var kit = new Kit();
            var user = g.Unit("Marco", 0, 0);
            var effect = New<AirStrikeAnimationEffect>();
            var curve = new Values.CurveValueRef().Set("_constant", new AnimationCurve());
            T Part<T>() where T : Component, new() => new GameObject().AddComponent<T>();
            var scene = new GameObject("AirStrike");
            // As in the HUD test, the object stays inactive until every field is set, so the view
            // wakes with its references in place.
            scene.SetActive(false);
            scene.AddComponent<AirStrikeAnimationView>().Set("_animationEffect", effect).Set("_attackFactory", kit.Factory).Set("_flow", g.Flow)
                .Set("_animRoot", Part<Transform>()).Set("_bombRoot", Part<Transform>()).Set("_plane", Part<CharacterAnimPlayer>()).Set("_planeAnim", new FxHandle())
                .Set("_trailFx", Part<CharacterAnimPlayer>()).Set("_trailAnim", new FxHandle()).Set("_bombRotationCurve", curve).Set("_bombHorizontalOffsetCurve", curve)
                .Set("_bombMainHits", new List<FxHandle> { new FxHandle() }).Set("_blackScreen", Part<SpriteRenderer>());
            scene.SetActive(true);

            g.Use(Act(Distance(2, 2), effect, kit.Effect<AttackEffect>()), user, g[0, 2]);
            // The camera ends focused on the targeted tile, which shows the view played the strike
            // through the flow.
            Assert.Equal(g[0, 2].ElevatedPosition, g.Flow.Camera.Focus);
        }

        [Fact]
        public void MoveAndAttackWithBonuses_BonusFromTheUnitsHitAtTheLanding()
        {
            var g = new Game();
            var user = g.Unit("Clark", 0, 0);
            var gun = Gun(user);
            var thrown = Foe(g, 1, 0);
            var landing = new[] { Foe(g, 3, 1), Foe(g, 4, 0, 3) };
            var bonus = New<Record>();
            var throwAction = Action(new[] { Distance(1, 1), Distance(2, 2, ("_usePreviousTargetAsOrigin", true)) }, new SpecialActionEffect[] { new Kit(Cross).Effect<MoveAndAttackWithBonusesEffect>(
                ("_pathPostProcess", New<PathPostProcess>()), ("_applyDamage", New<TacticMap.Damage.ApplyDamage>()), ("_bonusEffects", new List<SpecialActionEffect> { bonus }), ("_requiresKillsForBonus", true), ("_minimumUnitsHitForBonus", 1)) });

            // The first target picks the foe to throw. The second, set from that target, is its
            // landing tile (3, 0).
            g.Use(throwAction, user, g[1, 0], g[3, 0]);

            Assert.Equal(g[3, 0], thrown.CurrentNode);
            // Cross around (3, 0) takes the foe at (3, 1) from 10 to 7 and kills the one at (4,
            // 0).
            Assert.Equal(new[] { 7, 0 }, HP(landing));
            // The bonus needs a kill and at least one unit hit, and both happened at the landing.
            Assert.Equal(1, bonus.runs);
            // The gun still has all 5 rounds, so this effect spends no ammo.
            Assert.Equal(5, gun.CurrentAmmo);
        }
    }
}
