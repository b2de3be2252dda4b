/*
 * Unit tests for special actions: how an action chains its targetting steps, applies its
 * conditions and runs its effects, and how distance-based steps choose tiles. Each test builds a
 * small map through Game and places units by column and row. It assembles an action from
 * deserialized steps and effects with the Distance and Action helpers. It then either asks for the
 * next step's range after some picks, or uses the action on a list of targets and inspects the
 * returned context. Two nested types give the tests a condition with adjustable thresholds and an
 * effect that logs each phase it is called for.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Rentetor.MetalSlug.Tests
{
    public class SpecialActionTests
    {
        /// <summary>A condition of the level's own: no use below a health, no tile on a given column.</summary>
        class TestCondition : SpecialActionCondition
        {
            /// <summary>
            /// CanUse passes while unit.HP &gt;= minimumHealth, so the default of 0 lets any unit
            /// with non-negative HP through.
            /// </summary>
            public int minimumHealth;
            /// <summary>
            /// CanValidate refuses any target whose x equals this value; with the default -1, no
            /// tile at a non-negative column is refused.
            /// </summary>
            public int forbiddenColumn = -1;
            public override ConditionDescription GetDescription() => null;
            public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit) => unit.HP >= minimumHealth;
            public override bool CanValidate(SAContext context, Node target) => target.x != forbiddenColumn;
        }

        /// <summary>An effect that records the phases it is run through.</summary>
        class TraceEffect : SpecialActionEffect
        {
            /// <summary>
            /// Entries are appended in call order, so a test can compare the whole sequence of
            /// phases at once.
            /// </summary>
            public readonly List<string> phases = new List<string>();
            public override EffectDescription GetDescription() => null;
            public override IEnumerator Prepare(SAContext context) { phases.Add("prepare"); yield return null; }
            public override void CleanBeforeUpdate(SAContext context) => phases.Add("clean-preview");
            public override void UpdateEffect(SAContext context) => phases.Add("preview");
            /// <summary>
            /// Logs context.LastQueued so the assertion shows which target the effect saw, e.g.
            /// "run (2, 0)".
            /// </summary>
            public override IEnumerator Run(SAContext context) { phases.Add("run " + context.LastQueued); yield return null; }
            public override IEnumerator Clean(SAContext context) { phases.Add("clean"); return CoroutineHelper.NoWait; }
            /// <summary>
            /// Logs hasBeenRun so the trace shows whether the prepare undo came after a run.
            /// </summary>
            public override IEnumerator CleanPrepare(SAContext context) { phases.Add("undo prepare, run: " + context.hasBeenRun); return CoroutineHelper.NoWait; }
        }

        /// <summary>
        /// Loads a DistanceTargetting with range min..max and an empty condition list, then
        /// overwrites each named serialized field, e.g. ("_crossShape", true).
        /// </summary>
        internal static DistanceTargetting Distance(int min, int max, params (string, object)[] fields)
        {
            var step = Deserializer.Load<DistanceTargetting>(("_range", new Vector2Int(min, max)), ("_conditions", new List<SpecialActionCondition>()));
            foreach (var (field, value) in fields) step.Set(field, value);
            return step;
        }

        /// <summary>
        /// Loads a SpecialAction from the given steps, effects and conditions; the action's own
        /// _range is left as loaded.
        /// </summary>
        internal static SpecialAction Action(IEnumerable<SpecialActionTargetting> steps, IEnumerable<SpecialActionEffect> effects, params SpecialActionCondition[] conditions)
            => Deserializer.Load<SpecialAction>(("_targettings", steps.ToList()), ("_conditions", conditions.ToList()), ("_effects", effects.ToList()));

        [Fact]
        public void SpecialAction_RunsEveryPhaseOfItsEffectsInOrder()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var trace = ScriptableObject.CreateInstance<TraceEffect>();
            // The target (2, 0) is two columns from the user, inside the step's 1..2.
            var action = Action(new[] { Distance(1, 2) }, new[] { trace });

            var context = game.Use(action, user, game[2, 0]);

            Assert.NotNull(context);
            // Expected order: prepare once, a preview cleared before and after its update, the run
            // on the queued target, the clean, and finally the prepare undo, which already sees
            // the run.
            Assert.Equal(new[] { "prepare", "clean-preview", "preview", "clean-preview", "run (2, 0)", "clean", "undo prepare, run: True" }, trace.phases);
            Assert.True(context.hasBeenRun);
        }

        [Fact]
        public void SpecialAction_TakesOneTargetAStepInOrder()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            // The second step measures from the first target.
            var action = Action(new[] { Distance(1, 1), Distance(2, 2, ("_usePreviousTargetAsOrigin", true)) }, new SpecialActionEffect[0]);

            // The second step keeps tiles exactly 2 from (1, 0): (3, 0) and (1, 2) qualify, while
            // (2, 0) is only 1 away.
            var second = game.Range(action, user, game[1, 0]);
            Assert.Contains(game[3, 0], second);
            Assert.Contains(game[1, 2], second);
            Assert.DoesNotContain(game[2, 0], second);

            var context = game.Use(action, user, game[1, 0], game[3, 0]);
            // Targets are queued in the order they were picked.
            Assert.Equal(new[] { game[1, 0], game[3, 0] }, new[] { context.GetQueuedTarget(0), context.GetQueuedTarget(1) });
        }

        [Fact]
        public void SpecialAction_ConditionsRefuseUseAndTiles()
        {
            var game = new Game();
            // Health 3 stays below the minimum of 5 set later in the test.
            var user = game.Unit("Marco", 0, 0, health: 3, actions: 2);
            var condition = ScriptableObject.CreateInstance<TestCondition>();
            condition.forbiddenColumn = 1;
            var action = Action(new[] { Distance(1, 1) }, new SpecialActionEffect[0], condition);

            // Column 1 is forbidden, so the use fails there and returns null; (0, 1) lies in
            // column 0 and passes.
            Assert.Null(game.Use(action, user, game[1, 0]));
            Assert.NotNull(game.Use(action, user, game[0, 1]));
            // Repeats the refusal at the level of TryValidateTarget, after filling the range by
            // hand.
            var context = game.Flow.SelectSpecialAction(user, action);
            action.FillRange(context);
            Assert.False(action.TryValidateTarget(context, game[1, 0]));

            // Raising the minimum above the unit's HP of 3 makes CanUse fail.
            condition.minimumHealth = 5;
            Assert.False(action.CanUse(game.Map, user));
        }

        [Fact]
        public void SpecialAction_AutoValidatesWhenEveryValidTargetIsQueued()
        {
            // A 3x1 map: from (0, 0), the tiles (1, 0) and (2, 0) both lie within 1..2.
            var game = new Game(3, 1);
            var user = game.Unit("Marco", 0, 0);
            // The second step may complete on its own once at least one target is queued, and it
            // may not reuse a queued tile.
            var auto = Distance(1, 2, ("_allowAutovalidate", true), ("_minimumTargetsInQueueForAutovalidate", 1), ("_forbidTargetReuse", true));
            var action = Action(new[] { Distance(1, 2, ("_forbidTargetReuse", true)), auto }, new SpecialActionEffect[0]);

            var context = game.Flow.SelectSpecialAction(user, action);
            action.FillRange(context);
            // Two tiles were valid and one is queued: the second step cannot complete on its own.
            Assert.False(action.TryValidateTarget(context, game[1, 0]));
            // Refills so the second step's valid targets are computed before the next pick.
            action.FillRange(context);
            // Picking the last valid tile completes the action and marks the context validated.
            Assert.True(action.TryValidateTarget(context, game[2, 0]));
            Assert.True(context.validated);

            // On a 2x1 map, (1, 0) is the only tile within 1..2 of (0, 0).
            var other = new Game(2, 1);
            // The same user instance is placed on the second map.
            other.Map.AddCharacter(user, other[0, 0]);
            var single = other.Flow.SelectSpecialAction(user, action);
            action.FillRange(single);
            // Its only valid tile is queued by the first step: the second validates itself.
            Assert.True(action.TryValidateTarget(single, other[1, 0]));
        }

        [Fact]
        public void DistanceTargetting_KeepsTilesWithinRangeAndAltitude()
        {
            // The height grid gives the tile (2, 0) a height of 1 and every other tile a height of
            // 0.
            var game = new Game(5, 5, new[] { new[] { 0, 0, 1, 0, 0 }, new[] { 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 0, 0 } });
            var user = game.Unit("Marco", 0, 0);

            // Tiles 2 to 3 steps from (0, 0) are (2,0), (1,1), (0,2), (3,0), (2,1), (1,2) and
            // (0,3); (2, 0) drops out because its height differs.
            var range = game.Range(Action(new[] { Distance(2, 3) }, new SpecialActionEffect[0]), user);
            Assert.Equal(new[] { game[3, 0], game[0, 2], game[1, 1], game[1, 2], game[2, 1], game[0, 3] }.OrderBy(n => n.ToString()), range.OrderBy(n => n.ToString()));

            // With the altitude check off, the raised tile (2, 0) comes back.
            var anyAltitude = game.Range(Action(new[] { Distance(2, 2, ("_checkAltitude", false)) }, new SpecialActionEffect[0]), user);
            Assert.Contains(game[2, 0], anyAltitude);

            // The cross shape keeps only the user's row and column, so the diagonal (1, 1) goes
            // and (0, 3) stays.
            var cross = game.Range(Action(new[] { Distance(1, 3, ("_crossShape", true)) }, new SpecialActionEffect[0]), user);
            Assert.DoesNotContain(game[1, 1], cross);
            Assert.Contains(game[0, 3], cross);
        }

        [Fact]
        public void DistanceTargetting_ForbidsReusingATileOrItsEntity()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            // The second step starts at distance 0 from the first target, so the target itself is
            // a candidate unless reuse is forbidden.
            var reuse = Action(new[] { Distance(1, 2), Distance(0, 2, ("_usePreviousTargetAsOrigin", true), ("_forbidTargetReuse", true)) }, new SpecialActionEffect[0]);

            Assert.DoesNotContain(game[1, 0], game.Range(reuse, user, game[1, 0]));
            // Without the reuse flag, the first target stays selectable at distance 0.
            var free = Action(new[] { Distance(1, 2), Distance(0, 2, ("_usePreviousTargetAsOrigin", true)) }, new SpecialActionEffect[0]);
            Assert.Contains(game[1, 0], game.Range(free, user, game[1, 0]));
        }

        [Fact]
        public void DistanceTargetting_RefusesTilesOverVoidUnlessAllowed()
        {
            var game = new Game(2, 1);
            var user = game.Unit("Marco", 0, 0);
            // Both nodes are added to the extended graph beyond the 2x1 base map.
            var bridge = game.Map.ExtendGraph.AddNode(new Node(2, 0));
            var high = game.Map.ExtendGraph.AddNode(new Node(0, 1, 0, 1));

            // By default the extended node (2, 0) is not in range.
            Assert.DoesNotContain(bridge, game.Range(Action(new[] { Distance(1, 2) }, new SpecialActionEffect[0]), user));
            var overVoid = game.Range(Action(new[] { Distance(1, 2, ("_rangeOverVoid", true)) }, new SpecialActionEffect[0]), user);
            Assert.Contains(bridge, overVoid);
            // At another elevation with nothing below it, the tile stays in range.
            Assert.Contains(high, overVoid);

            // Adding a plain node at column 0, row 1 covers the raised node, which then leaves the
            // range.
            game.Map.ExtendGraph.AddNode(new Node(0, 1));
            var covered = game.Range(Action(new[] { Distance(1, 2, ("_rangeOverVoid", true)) }, new SpecialActionEffect[0]), user);
            Assert.DoesNotContain(high, covered);
        }

        [Fact]
        public void DistanceTargetting_CrossShapeStopsAtObstacles()
        {
            // A 5x1 row, with a unit on (2, 0) between the user and the far tiles.
            var game = new Game(5, 1);
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Crate", 2, 0);
            var computer = ScriptableObject.CreateInstance<Rentetor.MetalSlug.TacticMap.Attack.RangeComputer>();
            var step = Distance(1, 4, ("_crossShape", true), ("_rangeComputer", computer));

            var range = game.Range(Action(new[] { step }, new SpecialActionEffect[0]), user);
            // The exploration includes the occupied tile but not the tiles past it.
            Assert.Contains(game[2, 0], range);
            Assert.DoesNotContain(game[3, 0], range);

            // The cross exploration takes the action's range where the step uses it.
            var byAction = Distance(0, 1, ("_useActionRange", true), ("_crossShape", true), ("_rangeComputer", computer));
            // The step's own 0..1 is replaced by the action's 1..4, which reaches (2, 0) at
            // distance 2.
            Assert.Contains(game[2, 0], game.Range(Action(new[] { byAction }, new SpecialActionEffect[0]).Set("_range", new Vector2Int(1, 4)), user));
        }

        [Fact]
        public void PopTargetEffect_LeavesTheShortenedQueueToLaterEffects()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var trace = ScriptableObject.CreateInstance<TraceEffect>();
            // Two one-tile steps queue (1, 0) and then (2, 0); the pop effect runs before the
            // trace.
            var action = Action(new[] { Distance(1, 1), Distance(1, 1, ("_usePreviousTargetAsOrigin", true)) },
                new SpecialActionEffect[] { ScriptableObject.CreateInstance<PopTargetEffect>(), trace });

            var context = game.Use(action, user, game[1, 0], game[2, 0]);

            // One target is left after the pop, and the trace saw (1, 0) as the last queued
            // target, so the pop removed (2, 0).
            Assert.Equal(1, context.QueueCount);
            Assert.Contains("run (1, 0)", trace.phases);
        }

        [Fact]
        public void SetDirectionEffect_TurnsTheUserToTheTarget()
        {
            var game = new Game();
            // The target (0, 2) lies on the user's row at a lower column, so the user ends up
            // facing Left.
            var user = game.Unit("Marco", 2, 2);
            var action = Action(new[] { Distance(1, 2) }, new SpecialActionEffect[] { ScriptableObject.CreateInstance<SetDirectionEffect>() });

            game.Use(action, user, game[0, 2]);
            Assert.Equal(EDirection.Left, user.CurrentDirection);
        }
    }
}
