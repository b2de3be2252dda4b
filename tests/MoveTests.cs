/*
 * Tests the special actions that move units: teleports, walks around blockers, jumps, swaps,
 * throws, lifts, dashes and rides. Each test builds a small game, performs the action through
 * game.Use with one or two target tiles, and then checks which unit stands on which tile with On.
 * It also checks the unit recorded in the context's moved map, the world position, HP and the
 * animations played. Effects that also attack get their hit pattern from the attack tests' Kit,
 * and effects that lend a weapon are set up through WithWeapon. The last test builds paths with
 * PathFactory directly, without an action.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Rentetor.MetalSlug.Tests
{
    /// <summary>Moves, jumps, teleports and swaps, and the path system they rest on.</summary>
    public class MoveTests
    {
        /// <summary>
        /// Each targeting step takes one of the targets passed to game.Use, in order.
        /// </summary>
        static SpecialAction Action(SpecialActionEffect effect, params SpecialActionTargetting[] steps)
            => SpecialActionTests.Action(steps, new[] { effect });

        static DistanceTargetting Distance(int min, int max) => SpecialActionTests.Distance(min, max);

        /// <summary>
        /// crossUnits lets a path pass through tiles that hold units. The last test shows it does
        /// not let a path pass props.
        /// </summary>
        static PathFactory Factory(bool crossUnits = false) => Deserializer.Load<PathFactory>(("_crossUnits", crossUnits));

        /// <summary>
        /// A property, so each use loads a new post-process asset.
        /// </summary>
        static PathPostProcess Post => Deserializer.Load<PathPostProcess>();

        /// <summary>
        /// Gives an effect a weapon sheet, an equip helper and a prefab reference wrapping a new
        /// WeaponInstance. Tests check afterwards that the weapon was taken off again.
        /// </summary>
        static T WithWeapon<T>(T effect) where T : SpecialActionEffect
            => effect.Set("_weapon", Deserializer.Load<Weapons.WeaponSheet>()).Set("_equipWeapon", Deserializer.Load<TacticMap.Weapons.EquipWeapon>())
                .Set("_weaponPrefabRef", new UnityEngine.AddressableAssets.AssetReferenceGameObject(new GameObject("Weapon").AddComponent<WeaponInstance>().gameObject));

        /// <summary>
        /// Null when the tile is empty.
        /// </summary>
        static CharacterInstance On(Game game, int x, int y)
            => game.Map.TryFindCharacterOnNode(game[x, y], out var unit) ? unit : null;

        [Fact]
        public void TeleportUserEffect_PutsTheUserOnTheTarget()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var teleport = Deserializer.Load<TeleportUserEffect>(("_pathPostProcess", Post));

            var context = game.Use(Action(teleport, Distance(1, 3)), user, game[3, 0]);

            Assert.Same(user, On(game, 3, 0));
            Assert.Equal(game[3, 0], context.moved[user]);
            // A teleport leaves no previewed path behind in the context.
            Assert.Empty(context.previewedPaths);
        }

        [Fact]
        public void OverheadMoveToTargetEffect_WalksAroundUnitsToTheTarget()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Raider", 1, 0, enemy: true);
            game.Unit("Raider", 1, 1, enemy: true);
            var move = Deserializer.Load<OverheadMoveToTargetEffect>(("_pathFactory", Factory()), ("_pathPostProcess", Post));

            // The enemies on (1,0) and (1,1) stand between the user and (2,0), so the walk must
            // take a detour. The test expects the user to end facing Down.
            var context = game.Use(Action(move, Distance(1, 4)), user, game[2, 0]);

            Assert.Same(user, On(game, 2, 0));
            Assert.Equal(game[2, 0], context.moved[user]);
            Assert.Equal(EDirection.Down, user.CurrentDirection);
        }

        [Fact]
        public void CharactersNodesPermutationEffect_SwapsTheUserAndTheTarget()
        {
            var game = new Game();
            // Two actions, because the test swaps twice in one turn.
            var user = game.Unit("Nadia", 0, 0, actions: 2);
            var raider = game.Unit("Raider", 2, 0, enemy: true);
            var drone = new GameObject("Drone").AddComponent<CharacterInstance>();
            var swap = Deserializer.Load<CharactersNodesPermutationEffect>(("_firstTargetIsSelf", true), ("_dronePrefab", drone), ("_pathPostProcess", Post));

            var context = game.Use(Action(swap, Distance(1, 3)), user, game[2, 0]);

            Assert.Same(user, On(game, 2, 0));
            Assert.Same(raider, On(game, 0, 0));
            // Only the other unit is checked in moved here, on the user's old tile.
            Assert.Equal(game[0, 0], context.moved[raider]);

            // Without a path post-process, the user still ends its loop once the units are swapped.
            user.View.PlayedAnimations.Clear();
            // The animation list was cleared first, so "nudgeEnd" must come from this second swap.
            // It targets (0,0), where the enemy now stands, and sends the user back there.
            game.Use(Action(Deserializer.Load<CharactersNodesPermutationEffect>(("_firstTargetIsSelf", true), ("_dronePrefab", drone)), Distance(1, 3)), user, game[0, 0]);
            Assert.Same(user, On(game, 0, 0));
            Assert.Contains("nudgeEnd", user.View.PlayedAnimations);
        }

        [Fact]
        public void JumpToTargetEffect_LandsTheUserOnTheTargetAndKeepsItThere()
        {
            var game = new Game();
            var user = game.Unit("Fio", 0, 0);
            var jump = Deserializer.Load<JumpToTargetEffect>(("_jumpSpeed", 2f), ("_loopAnim", "jump"), ("_endAnim", "land"));
            var action = Action(jump, Distance(1, 3));
            game.Use(action, user, game[2, 1]);

            Assert.Same(user, On(game, 2, 1));
            // The user lands at the tile's elevated position, not just on the node.
            Assert.Equal(game[2, 1].ElevatedPosition, user.transform.position);
            Assert.Contains("land", user.View.PlayedAnimations);
            // The preview's simulation, freed after the jump, does not take the user back.
            Assert.Equal(game[2, 1], user.CurrentNode);
        }

        [Fact]
        public void ExplosiveJumpEffect_BlastsTheOriginJumpsAndBlastsTheLanding()
        {
            var game = new Game();
            // Four neighbour offsets. Each blast hits the units next to its centre.
            var kit = new AttackTests.Kit(Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right);
            var user = game.Unit("Fio", 0, 0);
            var nearOrigin = game.Unit("Raider", 0, 1, enemy: true);
            var nearLanding = game.Unit("Grunt", 3, 1, enemy: true);
            var jump = kit.Effect<ExplosiveJumpEffect>(("_pathPostProcess", Post));

            game.Use(Action(jump, Distance(1, 3)), user, game[3, 0]);

            Assert.Same(user, On(game, 3, 0));
            Assert.Equal(game[3, 0].ElevatedPosition, user.transform.position);
            // The enemy next to the origin and the one next to the landing both drop to 7. The
            // user, who leaves the origin before landing, keeps 10.
            Assert.Equal(7, nearOrigin.HP);
            Assert.Equal(7, nearLanding.HP);
            Assert.Equal(10, user.HP);
        }

        // A unit next to the user, then a tile two steps from it.
        static SpecialAction Throw(SpecialActionEffect effect)
            => Action(effect, Distance(1, 1), SpecialActionTests.Distance(2, 2, ("_usePreviousTargetAsOrigin", true)));

        [Fact]
        public void MoveTargetEffect_SendsThePickedUnitToTheTile()
        {
            var game = new Game();
            // Two actions for two throws in one turn.
            var user = game.Unit("Ralf", 0, 0, actions: 2);
            var raider = game.Unit("Raider", 1, 0, enemy: true);
            var move = Deserializer.Load<MoveTargetEffect>(("_pathPostProcess", Post));

            var context = game.Use(Throw(move), user, game[1, 0], game[3, 0]);

            Assert.Same(raider, On(game, 3, 0));
            Assert.Equal(game[3, 0].ElevatedPosition, raider.transform.position);
            Assert.Equal(game[3, 0], context.moved[raider]);
            Assert.Contains("hit", raider.View.PlayedAnimations);

            // With no unit on the first tile there is nothing to send.
            game.Use(Throw(move), user, game[0, 1], game[0, 3]);
            // (0,1) is empty, so nothing is thrown to (0,3).
            Assert.Null(On(game, 0, 3));
        }

        [Fact]
        public void ClarkLiftMoveTargetEffect_LiftsTheFirstUnitOnTheLineTowardsThePickedTile()
        {
            var game = new Game();
            var user = game.Unit("Clark", 0, 0);
            var raider = game.Unit("Raider", 2, 0, enemy: true);
            var lift = Deserializer.Load<ClarkLiftMoveTargetEffect>(("_pathPostProcess", Post));
            // The target is (3,0), but the first unit on the line from the user is the enemy on
            // (2,0). That enemy is lifted to (3,2), two steps from the first target, and the user
            // stays put.
            var action = Action(lift, Distance(1, 3), SpecialActionTests.Distance(2, 2, ("_usePreviousTargetAsOrigin", true)))
                .Set("_range", new Vector2Int(1, 3));

            game.Use(action, user, game[3, 0], game[3, 2]);

            Assert.Same(raider, On(game, 3, 2));
            Assert.Same(user, On(game, 0, 0));
        }

        [Fact]
        public void MoveAndAttackTarget_SendsThePickedUnitAndHitsItWhereItLands()
        {
            var game = new Game();
            var user = game.Unit("Ralf", 0, 0);
            var raider = game.Unit("Raider", 1, 0, enemy: true);
            // A zero offset, so the hit falls on the thrown unit's own landing tile: 10 → 7.
            var move = new AttackTests.Kit(Vector2Int.zero).Effect<MoveAndAttackTarget>(("_pathPostProcess", Post));

            var context = game.Use(Throw(move), user, game[1, 0], game[3, 0]);

            Assert.Same(raider, On(game, 3, 0));
            Assert.Equal(game[3, 0], context.moved[raider]);
            Assert.Equal(7, raider.HP);
        }

        [Theory]
        [InlineData(typeof(SpecialActions.Move.ArgentineBackbreakerMove))]
        [InlineData(typeof(SpecialActions.Move.CatapultMove))]
        [InlineData(typeof(SpecialActions.Move.FlyingBladeMove))]
        [InlineData(typeof(SpecialActions.Move.FlyingKamikazeMove))]
        [InlineData(typeof(SpecialActions.Move.GiantKnuckleMove))]
        public void MoveTargetStrategies_PlayTheThrowAndLandTheUnitOnTheTile(System.Type strategyType)
        {
            var game = new Game();
            var user = game.Unit("Ralf", 0, 0);
            var raider = game.Unit("Raider", 1, 0, enemy: true);
            // Deserializer.Load is generic, so it is called through reflection to load the
            // strategy type given by the test case, with no fields set.
            var load = typeof(Deserializer).GetMethod(nameof(Deserializer.Load)).MakeGenericMethod(strategyType);
            var strategy = (SpecialActions.Move.MoveTargetStrategy)load.Invoke(null, new object[] { new (string, object)[0] });
            // The user plays this animation name, which the last assertion looks for.
            strategy.Set("_anim", "throw").Set("_audioPlayer", Deserializer.Load<Rentetor.Tools.Audio.AudioPlayer>());
            var move = Deserializer.Load<MoveTargetEffect>(("_moveStrategy", strategy), ("_pathPostProcess", Post));

            game.Use(Throw(move), user, game[1, 0], game[3, 0]);

            Assert.Same(raider, On(game, 3, 0));
            Assert.Equal(game[3, 0].ElevatedPosition, raider.transform.position);
            Assert.True(raider.View.Visible);
            Assert.Contains("throw", user.View.PlayedAnimations);
        }

        [Fact]
        public void MagneticRiftTeleportEffect_TeleportsThePickedUnit()
        {
            var game = new Game();
            var user = game.Unit("Nadia", 0, 0);
            var raider = game.Unit("Raider", 1, 0, enemy: true);

            var context = game.Use(Throw(Deserializer.Load<MagneticRiftTeleportEffect>()), user, game[1, 0], game[3, 0]);

            Assert.Same(raider, On(game, 3, 0));
            Assert.True(raider.View.Visible);
            Assert.Equal(game[3, 0], context.moved[raider]);
        }

        [Fact]
        public void GlintSwapEffect_SwapsTheUnitsAndHitsTheEnemyBroughtIn()
        {
            var game = new Game();
            var kit = new AttackTests.Kit(Vector2Int.zero);
            var user = game.Unit("Glint", 0, 0, actions: 2);
            var ally = game.Unit("Ann", 1, 0);
            var raider = game.Unit("Raider", 3, 0, enemy: true);
            var preview = Deserializer.Load<PathContextReference>();
            // The preview reference holds a path context owned by the ally. After the swap the
            // reference must be empty.
            preview.SetObject(new PathContext());
            preview.Object.SetOwner(ally);
            var swap = kit.Effect<GlintSwapEffect>(("_pathPreview", preview), ("_pathPostProcess", Post));

            game.Use(Throw(swap), user, game[1, 0], game[3, 0]);

            Assert.Same(ally, On(game, 3, 0));
            Assert.Same(raider, On(game, 1, 0));
            // Only the enemy, brought in to (1,0), is hit. The ally sent to (3,0) keeps 10.
            Assert.Equal(7, raider.HP);
            Assert.Equal(10, ally.HP);
            Assert.False(preview.HasValue);

            // The first tile is now the enemy's, so this throw moves the enemy to (1,2).
            game.Use(Throw(swap), user, game[1, 0], game[1, 2]);
            Assert.Same(raider, On(game, 1, 2));
        }

        [Fact]
        public void SpaceyKunaiEffect_DashesThroughAndHitsEachUnitPassed()
        {
            var game = new Game();
            var kit = new AttackTests.Kit(Vector2Int.zero);
            var user = game.Unit("Leona", 0, 0);
            var first = game.Unit("Raider", 1, 0, enemy: true);
            var second = game.Unit("Grunt", 2, 0, enemy: true);
            // The fx list's element type is a non-public nested type, so the list and its one
            // entry are built through reflection.
            var fxType = typeof(SpaceyKunaiEffect).GetNestedType("SOrientedFx", System.Reflection.BindingFlags.NonPublic);
            var fxs = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(fxType));
            fxs.Add(System.Activator.CreateInstance(fxType).Set("front", new Fx.FxHandle()).Set("back", new Fx.FxHandle()));
            var kunai = kit.Effect<SpaceyKunaiEffect>(("_targetCondition", Deserializer.Load<SpecialActions.Conditions.WildRideCanReachTargetCondition>()), ("_fxs", fxs));

            var context = game.Use(Action(kunai, Distance(1, 4)), user, game[3, 0]);

            Assert.Same(user, On(game, 3, 0));
            Assert.Equal(game[3, 0], context.moved[user]);
            // Both units passed on the way to (3,0) are hit.
            Assert.Equal(7, first.HP);
            Assert.Equal(7, second.HP);
        }

        [Fact]
        public void WildRideEffect_RidesThroughHittingEachUnitWithTheLentWeapon()
        {
            var game = new Game();
            var kit = new AttackTests.Kit(Vector2Int.zero);
            var user = game.Unit("Marco", 0, 0);
            var first = game.Unit("Raider", 1, 0, enemy: true);
            var second = game.Unit("Grunt", 2, 0, enemy: true);
            var ride = WithWeapon(kit.Effect<WildRideEffect>(("_targetCondition", Deserializer.Load<SpecialActions.Conditions.WildRideCanReachTargetCondition>()),
                ("_applyAdrenaline", Deserializer.Load<TacticMap.Adrenaline.ApplyAdrenaline>(("_maxSurge", 10)))));

            var context = game.Use(Action(ride, Distance(1, 4)), user, game[4, 0]);

            Assert.Same(user, On(game, 4, 0));
            Assert.Equal(game[4, 0], context.moved[user]);
            Assert.Equal(7, first.HP);
            Assert.Equal(7, second.HP);
            // The ride passes two units, and the user ends with 2 surge.
            Assert.Equal(2, user.Surge);
            // The weapon was only lent for the ride.
            Assert.Null(user.EquippedWeapon);
        }

        [Fact]
        public void BusterWrathEffect_DashesUpToTheFirstUnitAndHitsIt()
        {
            var game = new Game();
            var kit = new AttackTests.Kit(Vector2Int.zero);
            var user = game.Unit("Clark", 0, 0, actions: 2);
            var raider = game.Unit("Raider", 3, 0, enemy: true);
            var dash = WithWeapon(kit.Effect<BusterWrathEffect>(("_pathPostProcess", Post)));

            // Aimed at the enemy's tile, the dash stops on (2,0), the last free tile before it,
            // and hits the enemy from there.
            var context = game.Use(Action(dash, Distance(1, 4)).Set("_range", new Vector2Int(1, 4)), user, game[3, 0]);

            Assert.Same(user, On(game, 2, 0));
            Assert.Equal(game[2, 0], context.moved[user]);
            Assert.Equal(7, raider.HP);
            Assert.Null(user.EquippedWeapon);

            // Set to fill the queue itself, its preview queues the path's end, then the unit hit.
            var aimed = game.Aim(Action(dash.Set("_setupTargets", true), Distance(1, 4)).Set("_range", new Vector2Int(1, 4)), user, game[3, 0]);
            // Only aimed, not performed. The lent weapon is already equipped at this point.
            Assert.Equal(new[] { game[2, 0], game[3, 0] }, new[] { aimed.GetQueuedTarget(0), aimed.GetQueuedTarget(1) });
            Assert.NotNull(user.EquippedWeapon);
            // Cancelled, the preview's queue and the lent weapon are taken back.
            PlayerLoop.Run(game.Flow.CancelSpecialAction(aimed));
            Assert.True(aimed.EmptyQueue);
            Assert.Null(user.EquippedWeapon);
        }

        [Fact]
        public void PathFactory_StopsShortOfBlockedTilesAndCrossesUnitsOnlyWhenAsked()
        {
            // A 3×3 grid in which enemies on (1,0) and (0,1) close off the user's corner.
            var game = new Game(3, 3);
            var user = game.Unit("Marco", 0, 0);
            game.Unit("Raider", 1, 0, enemy: true);
            game.Unit("Raider", 0, 1, enemy: true);

            // Walled in, or aimed at a unit's tile: no path, the unit stays on its tile.
            using (var path = Factory().CreatePath(game.Map, user, game[2, 0]))
                Assert.Equal(0, path.Distance);
            // A path aimed at a tile holding a unit does not leave the start, even when it may
            // cross units.
            using (var path = Factory(crossUnits: true).CreatePath(game.Map, user, game[1, 0]))
                Assert.Equal(game[0, 0], path.Target);
            using (var path = Factory(crossUnits: true).CreatePath(game.Map, user, game[2, 0]))
            {
                // Crossing the enemy on (1,0) gives a straight line of three nodes, with one line
                // segment and a final facing of Right.
                Assert.Equal(new[] { game[0, 0], game[1, 0], game[2, 0] }, path.Nodes);
                Assert.Single(path.Lines);
                Assert.Equal(EDirection.Right, path.GetFinalDirection());
            }
            // The path modifiers are taken off once the path is made.
            Assert.DoesNotContain(game.Map.Nodes, node => node.Blocked);

            // Crossing units crosses nothing else.
            var line = new Game(3, 1);
            var walker = line.Unit("Marco", 0, 0);
            // A single row with an obstacle prop in the middle, so the only way through is across
            // the prop.
            line.Map.SpawnProp(Deserializer.Load<TacticMapFactory>(), line[1, 0]).AddModule<TacticMap.Props.Obstacle>();
            using (var path = Factory(crossUnits: true).CreatePath(line.Map, walker, line[2, 0]))
                Assert.Equal(0, path.Distance);
        }
    }
}
