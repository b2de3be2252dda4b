/*
 * Checks how special-action effects and their UI views present themselves: animations, sounds, fx,
 * feedback text, and the range, pattern and upgrade displays. Each test builds a small Game with
 * units on a grid and loads the effect or view with fields given by name. It then runs the effect
 * through game.Use or the view through Setup, and reads what the recorders captured, such as
 * FxPlayer.Played, CharacterFeedback.Shown, audio.Played or the targets' values. Several recorders
 * are static lists, so a test clears them before acting. Non-public nested types are built by
 * reflection so their instances can be put into fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.UI;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.MetalSlug.Weapons;
using Rentetor.MetalSlug.Weapons.UI;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Formattor;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class PresentationTests
    {
        /// <summary>
        /// Builds an FxHandle by setting its instance and animation name fields by string, so tests
        /// can compare the played fx against these two names.
        /// </summary>
        static FxHandle Handle(string instance, string anim) => new FxHandle().Set("_instanceName", instance).Set("_animName", anim);

        /// <summary>
        /// Every config here uses startOffset Vector3.up and three lerp frames, so the expected
        /// start is the tile's elevated position plus up, and the lerp ends at the elevated
        /// position itself.
        /// </summary>
        static FxAnimationEffect.Config Config(FxAnimationEffect.Config.FxTarget on, FxAnimationEffect.Config.TargetType type = default, int orderOffset = 0)
            => new FxAnimationEffect.Config { playFxOnInstance = on, targetType = type, orderOffset = orderOffset, startOffset = Vector3.up, lerpFrames = 3 };

        [Fact]
        public void PlayAnimationEffect_PreparesThenPlaysFacingTheTarget()
        {
            var game = new Game();
            var user = game.Unit("Marco", 1, 1);
            var audio = Deserializer.Load<AudioPlayer>();
            var prep = Deserializer.Load<AudioEvent>();
            var run = Deserializer.Load<AudioEvent>();
            var effect = Deserializer.Load<PlayAnimationEffect>(("_prepareAnim", "aim"), ("_anim", "shoot"), ("_faceTarget", true),
                ("_audioPlayer", audio), ("_sfxPrep", prep), ("_sfxRun", run), ("_setShadow", true), ("_setShadowAfterFrames", 2));
            // Clearing the animations recorded during setup leaves only those the effect plays.
            user.View.PlayedAnimations.Clear();

            // Marco at (1,1) targets (1,3), two rows up, so facing the target turns him Up; the
            // prepare animation plays, then the main one, then the unit goes back to idle.
            var context = game.Use(Action(new[] { Distance(1, 3) }, new[] { effect }), user, game[1, 3]);

            Assert.NotNull(context);
            Assert.Equal(new[] { "aim", "shoot", "idle" }, user.View.PlayedAnimations);
            Assert.Equal(EDirection.Up, user.CurrentDirection);
            // The prepare sound comes before the run sound, matching the animation order.
            Assert.Equal(new[] { prep, run }, audio.Played);
            // With _setShadow on, the shadow is expected hidden once the action is done.
            Assert.False(user.View.ShadowVisible);
        }

        [Fact]
        public void FxAnimationEffect_PlaysTheHandleOnTheTargetInItsSortingPlusTheOffset()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var enemy = game.Unit("Raider", 2, 0, enemy: true);
            var effect = Deserializer.Load<FxAnimationEffect>(("_useFxHandle", true), ("_fxHandle", Handle("explosion", "blast")),
                ("_config", Config(FxAnimationEffect.Config.FxTarget.Target, FxAnimationEffect.Config.TargetType.CharacterInstance, 2)));
            // FxPlayer.Played is shared across tests, so it is emptied first.
            FxPlayer.Played.Clear();

            // A distance of 1 to 2 from (0,0) reaches (2,0), where the enemy stands, so the
            // CharacterInstance target type finds a character there.
            Assert.NotNull(game.Use(Action(new[] { Distance(1, 2) }, new[] { effect }), user, game[2, 0]));

            var fx = Assert.Single(FxPlayer.Played).config;
            Assert.Equal(("explosion", "blast"), (fx.instanceName, fx.animName));
            Assert.Equal(enemy.View.Renderer.sortingLayerName, fx.sortingLayer);
            // The config's order offset of 2 is added to the enemy renderer's order; for example,
            // an order of 5 gives 7.
            Assert.Equal(enemy.View.Renderer.sortingOrder + 2, fx.sortingOrder);
            Assert.Equal(game[2, 0].ElevatedPosition + Vector3.up, fx.worldPos);
            Assert.Equal(game[2, 0].ElevatedPosition, fx.endLerpPosition);
            Assert.Equal(3, fx.lerpFrames);

            // With no character on the tile, the fx still plays.
            game.Use(Action(new[] { Distance(1, 2) }, new[] { effect }), user, game[1, 0]);
            // Two entries mean one per Use, with nothing else played.
            Assert.Equal(2, FxPlayer.Played.Count);
        }

        [Theory]
        [InlineData(EDirection.Down, "front")]
        [InlineData(EDirection.Up, "back")]
        public void FxAnimationEffect_OrientedPicksTheBackHandleWhenTheUserFacesAway(EDirection facing, string expected)
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            // The facing is set before use; per the inline data, Down shows the front handle and
            // Up the back one.
            user.SetDirection(facing);
            var effect = Deserializer.Load<FxAnimationEffect>(("_useFxHandle", true), ("_oriented", true), ("_blocksFlow", true),
                ("_fxHandle", Handle("slash", "front")), ("_fxBackHandle", Handle("slash", "back")), ("_config", Config(FxAnimationEffect.Config.FxTarget.User)));
            FxPlayer.Played.Clear();

            // A 0 to 0 distance makes the user's own tile the target, and FxTarget.User plays the
            // fx on the user.
            game.Use(Action(new[] { Distance(0, 0) }, new[] { effect }), user, game[0, 0]);

            var fx = Assert.Single(FxPlayer.Played).config;
            Assert.Equal(expected, fx.animName);
            // With the default order offset of zero, the fx takes the user's renderer order
            // unchanged.
            Assert.Equal(user.View.Renderer.sortingOrder, fx.sortingOrder);
        }

        [Fact]
        public void FxAnimationEffect_WithoutHandlePlaysTheLoadedSpritesInOrderAndReleasesThem()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var sprites = new[] { new Sprite { name = "a" }, new Sprite { name = "b" } };
            // _useFxHandle is left off here, so the effect plays the sprite references, each
            // wrapped in an AssetReferenceAtlasedSprite.
            var effect = Deserializer.Load<FxAnimationEffect>(("_spritesRef", sprites.Select(s => new AssetReferenceAtlasedSprite(s)).ToList()),
                ("_config", Config(FxAnimationEffect.Config.FxTarget.Target, FxAnimationEffect.Config.TargetType.TargetsQueue)));
            FxPlayer.Played.Clear();
            // The release counter is static and may already be above zero, so the test keeps its
            // starting value.
            int released = Addressables.ReleasedCount;

            game.Use(Action(new[] { Distance(1, 2) }, new[] { effect }), user, game[1, 0]);

            var played = Assert.Single(FxPlayer.Played);
            // The sprites arrive in the order given, a then b.
            Assert.Equal(sprites, played.sprites);
            // A queued target gives only the node: no layer, order -1.
            Assert.Equal((null, -1), (played.config.sortingLayer, played.config.sortingOrder));
            Assert.Equal(game[1, 0].ElevatedPosition + Vector3.up, played.config.worldPos);
            // There are two more releases, one for each of the two sprite references.
            Assert.Equal(released + 2, Addressables.ReleasedCount);
        }

        [Fact]
        public void PlayChiropracticSpecialEffect_ShowsEachSpriteAFrameBehindThenInFrontOfTheTarget()
        {
            var game = new Game();
            var user = game.Unit("Fio", 0, 0);
            var target = game.Unit("Raider", 1, 0, enemy: true);
            // LayerRef is non-public, so it and a List of it are built through reflection to fill
            // _fxLayersRef.
            var layerType = typeof(PlayChiropracticSpecialEffect).GetNestedType("LayerRef", System.Reflection.BindingFlags.NonPublic);
            var layers = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(layerType));
            // One back layer holds b1 and one front layer holds f1 and f2.
            foreach (var (names, front) in new[] { (new[] { "b1" }, false), (new[] { "f1", "f2" }, true) })
            {
                var layer = Activator.CreateInstance(layerType)
                    .Set("sprites", names.Select(n => new AssetReferenceAtlasedSprite(new Sprite { name = n })).ToList()).Set("front", front);
                layers.Add(layer);
            }
            var effect = Deserializer.Load<PlayChiropracticSpecialEffect>(("_fxLayersRef", layers));
            var shown = new List<(string, int)>();
            // The watcher starts before Use so the flame renderer is sampled frame by frame while
            // the effect runs.
            var seen = CoroutineHelperWatch(shown);

            game.Use(Action(new[] { Distance(1, 1) }, new[] { effect }), user, game[1, 0]);

            int order = target.View.Renderer.sortingOrder;
            // If the target's order is, say, 4, then b1 is shown at 3 behind it, and f1 and f2 at
            // 5 in front of it.
            Assert.Equal(new[] { ("b1", order - 1), ("f1", order + 1), ("f2", order + 1) }, shown);
            // The last renderer recorded ends with no sprite, on the target's sorting layer and at
            // its tile's elevated position.
            var renderer = seen[^1];
            Assert.Null(renderer.sprite);
            Assert.Equal(target.View.Renderer.sortingLayerName, renderer.sortingLayerName);
            Assert.Equal(game[1, 0].ElevatedPosition, renderer.transform.position);
        }

        [Theory]
        [InlineData(0, new[] { "user" })]
        [InlineData(1, new[] { "target" })]
        [InlineData(2, new[] { "user", "target" })]
        public void CharacterFeedbacksEffect_ShowsTheFeedbackOverTheUserTheTargetOrBoth(int type, string[] expected)
        {
            var game = new Game();
            var user = game.Unit("user", 0, 0);
            game.Unit("target", 1, 0, enemy: true);
            var effect = Deserializer.Load<CharacterFeedbacksEffect>(("_feedback", "Tired!"));
            // Feedback is a non-public enum, so Enum.ToObject turns the inline int into it: 0
            // gives the user, 1 the target, 2 both.
            effect.Set("_type", Enum.ToObject(typeof(CharacterFeedbacksEffect).GetNestedType("Feedback", System.Reflection.BindingFlags.NonPublic), type));
            CharacterFeedback.Shown.Clear();

            game.Use(Action(new[] { Distance(1, 1) }, new[] { effect }), user, game[1, 0]);

            // The units are named after their roles, so the shown names read as the expected
            // roles.
            Assert.Equal(expected, CharacterFeedback.Shown.Select(f => f.unit.name));
            Assert.All(CharacterFeedback.Shown, f => Assert.Equal("Tired!", f.text));
        }

        [Fact]
        public void SpecialActionAoeGridView_ShowsThePatternOfTheFirstEffectThatHasOne()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var cells = new List<Vector2Int> { Vector2Int.zero, Vector2Int.up, Vector2Int.right };
            var weapon = Deserializer.Load<WeaponSheet>(("_aoe", Deserializer.Load<AoEPatron>(("_nodes", cells))));
            var pattern = Deserializer.Load<OverrideWeaponEffect>(("_weapon", weapon));
            var go = new GameObject("Grid");
            var grid = go.AddComponent<AoEPatronView>();
            var view = go.AddComponent<SpecialActionAoeGridView>().Set("_view", grid);

            // The PlayAnimationEffect comes first and has no pattern, so the view moves on to the
            // OverrideWeaponEffect and lights its weapon's three cells.
            view.Setup(new SpecialActionUiContext(Action(new[] { Distance(1, 2) }, new SpecialActionEffect[] { Deserializer.Load<PlayAnimationEffect>(), pattern }), user));
            Assert.Equal(cells, grid.LitCells);
            Assert.True(go.activeSelf);

            // With no effect that has a pattern, the cells are cleared and the grid object is
            // turned off.
            view.Setup(new SpecialActionUiContext(Action(new[] { Distance(1, 2) }, new[] { Deserializer.Load<PlayAnimationEffect>() }), user));
            Assert.Empty(grid.LitCells);
            Assert.False(go.activeSelf);
        }

        /// <summary>
        /// Adds a T to go and returns it, so several targets of one type can sit on the same
        /// object.
        /// </summary>
        static T Component<T>(GameObject go) where T : Component, new() => go.AddComponent<T>();

        [Fact]
        public void SpecialActionRangeView_ShowsTheRangeAndItsShape()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var go = new GameObject("Range");
            var (text, min, max) = (Component<RentetorText>(go), Component<IntTarget>(go), Component<IntTarget>(go));
            var (cross, circle, over) = (Component<BoolTarget>(go), Component<BoolTarget>(go), Component<BoolTarget>(go));
            var view = go.AddComponent<SpecialActionRangeView>().Set("_formattor", Deserializer.Load<RangeFormattor>()).Set("_text", text)
                .Set("_minRange", min).Set("_maxRange", max).Set("_rangeTypeCrossShape", cross).Set("_rangeTypeCircleShape", circle).Set("_rangeTypeOver", over);
            // Range 1 to 3, cross shape and no altitude check; the same range goes both into
            // Distance and into _range.
            var action = Action(new[] { Distance(1, 3) }, new SpecialActionEffect[0]).Set("_range", new Vector2Int(1, 3)).Set("_crossShape", true).Set("_checkAltitude", false);

            view.Setup(new SpecialActionUiContext(action, user));

            // The RangeFormattor writes the range as min-max.
            Assert.Equal("1-3", text.Text);
            Assert.Equal((1, 3), (min.Value, max.Value));
            // Cross is on and circle is off, and the over flag is expected on while _checkAltitude
            // is false.
            Assert.Equal((true, false, true), (cross.Value, circle.Value, over.Value));
        }

        [Fact]
        public void AbilitySpecialActionUpgradeView_StylesEachDeltaAsAnUpgradeADowngradeOrNoChange()
        {
            var ability = Deserializer.Load<Ability>();
            var requirement = Deserializer.Load<Ability>();
            // Builds an action with the given adrenaline cost and a range from 1 to max.
            SpecialActionProxy Sa(int cost, int max) => Action(new[] { Distance(1, max) }, new SpecialActionEffect[0]).Set("_adrenalineCost", cost).Set("_range", new Vector2Int(1, max));
            // The ability costs 2 with a reach of 4; the requirement it is compared with costs 3
            // with a reach of 3.
            var table = Deserializer.Load<AbilitySpecialActionsTable>(("_entries", new List<AbilitySpecialActionsTable.Entry>
            {
                new AbilitySpecialActionsTable.Entry { key = ability, value = Sa(2, 4) },
                new AbilitySpecialActionsTable.Entry { key = requirement, value = Sa(3, 3) },
            }));
            // Three styles named up, down and same, which the descriptor below refers to by name.
            var sheet = Deserializer.Load<TMP_StyleSheet>(("_styles", new List<TMP_Style> { new TMP_Style("up"), new TMP_Style("down"), new TMP_Style("same") }));
            var go = new GameObject("Upgrade");
            // Target builds one UpgradeTarget through its non-public constructor, with its own
            // text, variable and flags on the shared object; lessIsMore marks a value where the
            // smaller number is the upgrade.
            var targetType = typeof(AbilitySpecialActionUpgradeView).GetNestedType("UpgradeTarget", System.Reflection.BindingFlags.NonPublic);
            (object target, TMP_Text text, LocalizeStringVariable variable, BoolTarget upgrade, BoolTarget downgrade, IntTarget delta) Target(bool lessIsMore)
            {
                var text = Component<TMP_Text>(go);
                text.styleSheet = sheet;
                var variable = Deserializer.Load<LocalizeStringVariable>();
                var (upgrade, downgrade, delta) = (Component<BoolTarget>(go), Component<BoolTarget>(go), Component<IntTarget>(go));
                var target = Activator.CreateInstance(targetType, true).Set("_lessIsMore", lessIsMore).Set("_tmp", text).Set("_variable", variable)
                    .Set("_isUpgrade", upgrade).Set("_isDowngrade", downgrade).Set("_delta", delta);
                return (target, text, variable, upgrade, downgrade, delta);
            }
            // For cost, less is better; for both ranges, more is better.
            var (cost, minRange, maxRange) = (Target(true), Target(false), Target(false));
            var view = go.AddComponent<AbilitySpecialActionUpgradeView>().Set("_specialActionTables", table)
                .Set("_style", Deserializer.Load<CharacteristicUpgradeStyleDescriptor>(("_upgradeStyle", "up"), ("_downgradeStyle", "down"), ("_unmodifiedStyle", "same")))
                .Set("_adrCost", cost.target).Set("_minRange", minRange.target).Set("_maxRange", maxRange.target);

            // Deltas are the ability's value minus the requirement's: cost 2-3 = -1, max range 4-3
            // = +1, min range 1-1 = 0.
            view.Setup(new AbilityContext(ability, requirement));

            // One adrenaline less is better; one more tile of reach too; the same minimum is no change.
            Assert.Equal((-1, true, false, "up", "up"), (cost.delta.Value, cost.upgrade.Value, cost.downgrade.Value, cost.text.textStyle?.name, cost.variable.Style));
            Assert.Equal((1, true, "up"), (maxRange.delta.Value, maxRange.upgrade.Value, maxRange.text.textStyle?.name));
            Assert.Equal((0, false, false, "same"), (minRange.delta.Value, minRange.upgrade.Value, minRange.downgrade.Value, minRange.text.textStyle?.name));

            // With no requirement there is nothing to compare, so the cost shows a delta of 0 and
            // the unmodified style.
            view.Setup(new AbilityContext(ability, null));
            Assert.Equal((0, "same"), (cost.delta.Value, cost.text.textStyle?.name));
        }

        /// <summary>
        /// Finds the last SpriteRenderer whose object is named Chiro_Flame, or null.
        /// </summary>
        static SpriteRenderer Flame() => UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().LastOrDefault(r => r.gameObject?.name == "Chiro_Flame");

        /// <summary>Records, each frame, the sprite the effect's renderer shows when it changes; returns the renderers seen.</summary>
        static List<SpriteRenderer> CoroutineHelperWatch(List<(string, int)> shown)
        {
            // The coroutine fills this list, so callers read it after the watched effect has run.
            var seen = new List<SpriteRenderer>();
            IEnumerator Watch()
            {
                // A flame renderer that exists before the effect starts is ignored, so only the
                // effect's own renderer counts.
                var before = Flame();
                // Twenty frames bound the watch.
                for (int frame = 0; frame < 20; frame++)
                {
                    var renderer = Flame();
                    var sprite = renderer != before ? renderer.sprite : null;
                    // A sprite is recorded only when its name differs from the last one recorded,
                    // so a sprite held for several frames appears once, with the order it had in
                    // that frame.
                    if (sprite != null && (shown.Count == 0 || shown[^1].Item1 != sprite.name)) { shown.Add((sprite.name, renderer.sortingOrder)); seen.Add(renderer); }
                    yield return null;
                }
            }
            // Runs Watch on the player loop; the list is returned at once and grows as frames
            // pass.
            PlayerLoop.Start(Watch());
            return seen;
        }
    }
}
