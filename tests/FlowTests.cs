/*
 * Tests how the special action flow behaves around a use. They cover post-processors that record
 * moves or grant movement, actions and statuses, the turn a death is recorded on, the action a use
 * spends, assist and Alice invocations, the removal of assists at level end, and a tutorial
 * condition that follows the selected action. Each test builds its own Game, installs with
 * PostProcessors the post-processors it exercises, and after game.Use checks units, the map and
 * the tracked data. Where a new turn has to take effect before the next check, the test runs
 * PlayerLoop until idle; Alice following her slug needs one ticked frame.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.Tutorials;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Vehicles;
using UnityEngine.AddressableAssets;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.SpecialActions;
using UnityEngine;
using Xunit;

namespace Rentetor.MetalSlug.Tests
{
    public class FlowTests
    {
        /// <summary>
        /// Replaces the flow's whole list, so only the given post-processors run after each action.
        /// </summary>
        static void PostProcessors(Game game, params SpecialActionPostProcessor[] postProcessors)
            => game.Flow.Set("_specialActionPostProcessors", new List<SpecialActionPostProcessor>(postProcessors));

        [Fact]
        public void RecordMovesSaPostProcessor_RecordsEachUnitTheActionMoved()
        {
            var game = new Game();
            var user = game.Unit("Nadia", 0, 0);
            var raider = game.Unit("Raider", 2, 0, enemy: true);
            var data = ScriptableObject.CreateInstance<UnitsTrackedData>();
            PostProcessors(game, Deserializer.Load<RecordMovesSaPostProcessor>(("_unitsData", data)));

            game.Use(Swap(), user, game[2, 0]);

            // The swap moves both units, and both moves are recorded under the user who acted: the
            // user to (2, 0) and the raider to (0, 0).
            var moves = data.GetMoves(user);
            Assert.Equal(2, moves.Count);
            Assert.Contains((user, game[2, 0]), moves);
            Assert.Contains((raider, game[0, 0]), moves);
            // Nothing is recorded under the raider, which was moved but did not act.
            Assert.Empty(data.GetMoves(raider));
        }

        /// <summary>
        /// With _firstTargetIsSelf set, the test expects the user and the unit on the tile aimed
        /// within Distance(1, 3) to trade places.
        /// </summary>
        static SpecialAction Swap() => SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 3) }, new SpecialActionEffect[]
        {
            Deserializer.Load<CharactersNodesPermutationEffect>(("_firstTargetIsSelf", true),
                ("_dronePrefab", new GameObject("Drone").AddComponent<CharacterInstance>()), ("_pathPostProcess", Deserializer.Load<PathPostProcess>())),
        });

        [Fact]
        public void TheFlowRecordsTheTurnOfADeath_AndTheDeadLieOnTheirTile()
        {
            var game = new Game();
            var user = game.Unit("Marco", 2, 0, actions: 2);
            var foe = game.Unit("Raider", 2, 2, enemy: true, health: 3);
            var data = ScriptableObject.CreateInstance<UnitsTrackedData>();
            game.Flow.Set("_unitsData", data);
            // One new turn before the shot, so the death falls on turn 2.
            game.Flow.NewTurn();

            // A single shot kills the raider with 3 health.
            var shot = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 2) }, new SpecialActionEffect[] { new AttackTests.Kit(Vector2Int.zero).Effect<OrientedAttackEffect>() });
            game.Use(shot, user, game[2, 2]);

            Assert.False(foe.Alive);
            Assert.Equal(2, data.TurnOfDeath(foe));
            // The dead raider is still found on its tile, yet the tile counts as free.
            Assert.True(game.Map.TryFindCharacterOnNode(game[2, 2], out var lying) && lying == foe);
            Assert.True(game.Map.IsNodeFree(game[2, 2]));

            // Brought back, then killed again a turn later: the new death is the one recorded.
            foe.SetHP(3);
            // Spends Marco's second action on a plain action before the new turn.
            game.Use(SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[0]), user, game[2, 1]);
            game.Flow.NewTurn();
            game.Use(shot, user, game[2, 2]);
            // Killed on turn 3, the later death replaces the earlier one.
            Assert.Equal(3, data.TurnOfDeath(foe));
        }

        [Fact]
        public void ASpecialActionTakesOneOfTheUnitsActions_GivenBackOnANewTurn()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            // Each call builds a new action, so the refusal below is about the unit's spent action
            // and not about reusing one action.
            SpecialAction Plain() => SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[0]);
            var other = Plain();

            // With the default budget the unit gets one action a turn.
            Assert.NotNull(game.Use(Plain(), user, game[1, 0]));
            Assert.Null(game.Use(other, user, game[1, 0]));
            game.Flow.NewTurn();
            // The player loop runs until idle after the new turn, before the unit is expected to
            // act again.
            PlayerLoop.RunUntilIdle();
            Assert.NotNull(game.Use(other, user, game[1, 0]));
        }

        [Fact]
        public void CaffeinSaPostProcessor_GivesMovementOnlyToUnitsWithCaffein()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0, actions: 2);
            var caffein = Deserializer.Load<Ability>();
            PostProcessors(game, Deserializer.Load<CaffeinSaPostProcessor>(("_caffein", caffein), ("_bonusMovement", Deserializer.Load<ApplyBonusMovement>())));
            var action = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[0]);

            game.Use(action, user, game[1, 0]);
            // Without the caffein ability, the unit ends with 0 movement points.
            Assert.Equal(0, user.MovementPoints);

            user.AddAbility(caffein);
            game.Use(action, user, game[1, 0]);
            // With the ability, the same action leaves 3 movement points.
            Assert.Equal(3, user.MovementPoints);
        }

        [Fact]
        public void AnticipationSaPostProcessor_GivesTheStatusToMovedUnitsWithAnticipation()
        {
            var game = new Game();
            var user = game.Unit("Nadia", 0, 0, actions: 2);
            var raider = game.Unit("Raider", 2, 0, enemy: true);
            var anticipation = Deserializer.Load<Ability>();
            var weapons = Deserializer.Load<Status>();
            PostProcessors(game, Deserializer.Load<AnticipationSaPostProcessor>(("_anticipation", anticipation), ("_anticipationWeapons", weapons)));

            game.Use(Swap(), user, game[2, 0]);
            // The user lacks anticipation, so the first swap gives no status.
            Assert.False(user.HasStatus(weapons));

            user.AddAbility(anticipation);
            raider.AddAbility(anticipation);
            // After the first swap the raider stands on (0, 0), so this swap trades the two back;
            // both moved units hold the ability and both get the status, the target included.
            game.Use(Swap(), user, game[0, 0]);
            Assert.True(user.HasStatus(weapons));
            Assert.True(raider.HasStatus(weapons));
        }

        [Fact]
        public void InvokeAssistEffect_SpawnsTheAssistWithItsBonusesAndReplacesThePreviousOne()
        {
            var game = new Game();
            var nadia = game.Unit("Nadia", 2, 2, actions: 2);
            var botSheet = Deserializer.Load<Characters.CharacterSheet>(("_displayName", "Bot"), ("_maxHealth", 3));
            var prefab = new GameObject("Bot").AddComponent<CharacterInstance>().Set("_sheet", botSheet);
            var engineer = Deserializer.Load<Ability>();
            var armor = Deserializer.Load<Ability>();
            // _replacePreviousUnit is set, and the bonus list maps the engineer ability on the
            // user to armor on the assist.
            var invoke = Deserializer.Load<InvokeAssistEffect>(("_flow", game.Flow), ("_replacePreviousUnit", true),
                ("_factory", Deserializer.Load<TacticMapFactory>(("_characterPrefabs", new List<CharacterInstance> { prefab }))),
                ("_config", new CharacterMissionConfig { character = botSheet }),
                ("_bonuses", Deserializer.Load<InvokedAssistBonusAbilities>(("_bonuses", new List<InvokedAssistBonusAbilities.SBonus> { new InvokedAssistBonusAbilities.SBonus { userAbility = engineer, assistAbility = armor } }))));
            var action = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 2) }, new SpecialActionEffect[] { invoke });
            nadia.AddAbility(engineer);

            // The bot appears on the aimed tile with the bot sheet, joins the player party as an
            // assist, gets armor because Nadia holds engineer, and faces up.
            game.Use(action, nadia, game[2, 4]);
            Assert.True(game.Map.TryFindCharacterOnNode(game[2, 4], out var first));
            Assert.Equal(botSheet, first.Sheet);
            Assert.Contains(first, game.Players.AllInstances);
            Assert.True(game.Players.IsAssist(first));
            Assert.True(first.HasAbility(armor));
            Assert.Equal(Pathfinding.EDirection.Up, first.CurrentDirection);

            // A second use elsewhere kills the first bot and leaves the new one as the only living
            // bot.
            game.Use(action, nadia, game[0, 2]);
            Assert.True(game.Map.TryFindCharacterOnNode(game[0, 2], out var second));
            Assert.False(first.Alive);
            Assert.True(game.Map.TryGetCharacterBySheet(botSheet, out var alive) && alive == second);
        }

        /// <summary>
        /// Builds an AliceInvocation with range 1..3, one boardable slug sheet and a counter
        /// status; the prefab carries the animation names the tests check, among them "disappear"
        /// and "death".
        /// </summary>
        static AliceInvocation Alice(Game game, VehicleSheet slug, Status counter) => Deserializer.Load<AliceInvocation>(
            ("_range", new Vector2Int(1, 3)), ("_slugs", new List<VehicleSheet> { slug }), ("_aliceCounter", counter), ("_flow", game.Flow),
            ("_missionConfig", new CharacterMissionConfig()), ("_sheet", Deserializer.Load<Characters.CharacterSheet>(("_displayName", "Alice"), ("_maxHealth", 5))),
            ("_prefabRef", new AssetReferenceGameObject(new GameObject("Alice").AddComponent<AliceInstance>().Set("_appearAnimation", "appear").Set("_disappearAnimation", "disappear")
                .Set("_idleAnimation", "idle").Set("_moveAnimation", "move").Set("_moveEndAnimation", "moveEnd").Set("_deathAnimation", "death").gameObject)),
            ("_activationFx", new FxSortHandle { handle = new Fx.FxHandle(), config = new FxAnimationEffect.Config() }));

        [Fact]
        public void AliceInvocation_BoardsAnEmptySlugAndLeavesOnTheSecondNewTurn()
        {
            var game = new Game();
            var marco = game.Unit("Marco", 0, 0, actions: 2);
            var slugSheet = Deserializer.Load<VehicleSheet>(("_prefix", "metalSlug"));
            var slug = new GameObject("Slug").AddComponent<VehicleInstance>();
            slug.Init(slugSheet);
            slug.SetNode(game[0, 2]);
            game.Map.AddEntity(slug);
            var counter = Deserializer.Load<Status>();
            var invocation = Alice(game, slugSheet, counter);

            // Aimed at the slug two tiles away, Alice appears on its tile, boards it, joins the
            // party, gets the counter status and keeps a white renderer color.
            game.Use(invocation, marco, game[0, 2]);
            Assert.True(game.Map.TryFindCharacterOnNode(game[0, 2], out var alice) && invocation.IsInstance(alice));
            Assert.Same(alice, slug.Occupant);
            Assert.Contains(alice, game.Players.AllInstances);
            Assert.True(alice.HasStatus(counter));
            Assert.Equal(Color.white, alice.View.Renderer.color);
            // Occupied, the slug is no longer a target, and no other kind of target is left.
            Assert.False(invocation.CanUse(game.Map, marco));

            // After one new turn she is still aboard, with CurrentDurationInTurns at 2.
            game.Flow.NewTurn();
            PlayerLoop.RunUntilIdle();
            Assert.Equal(2, invocation.CurrentDurationInTurns);
            Assert.Same(alice, slug.Occupant);

            // The second new turn ends her stay: the slug is empty, she is out of the party and
            // off the map, and the invocation can be used again.
            game.Flow.NewTurn();
            PlayerLoop.RunUntilIdle();
            Assert.False(slug.Occupied);
            // She plays her disappear animation, not her death one.
            Assert.Contains("disappear", alice.View.PlayedAnimations);
            Assert.DoesNotContain("death", alice.View.PlayedAnimations);
            Assert.DoesNotContain(alice, game.Players.AllInstances);
            Assert.Null(alice.CurrentNode);
            Assert.True(invocation.CanUse(game.Map, marco));
        }

        [Fact]
        public void AliceInvocation_AliceFollowsHerSlugOnceAFrameIsTicked()
        {
            var game = new Game();
            var slugSheet = Deserializer.Load<VehicleSheet>();
            var slug = new GameObject("Slug").AddComponent<VehicleInstance>();
            slug.Init(slugSheet);
            slug.SetNode(game[0, 2]);
            game.Map.AddEntity(slug);
            game.Use(Alice(game, slugSheet, Deserializer.Load<Status>()), game.Unit("Marco", 0, 0), game[0, 2]);

            // After the slug moves and one frame is ticked, Alice is expected at the new tile's
            // elevated position.
            slug.SetNode(game[1, 2]);
            PlayerLoop.Tick();
            Assert.Equal(game[1, 2].ElevatedPosition, slug.Occupant.transform.position);
        }

        [Fact]
        public void AliceInvocation_RescuesPrisonersAndActivatesProps()
        {
            var game = new Game();
            var marco = game.Unit("Marco", 0, 0, actions: 3);
            // Components that perform a rescue and a prop use are added to the scene before the
            // invocation targets a prisoner and a prop.
            new GameObject("Flow").AddComponent<BasePerformRescuePrisoner>();
            new GameObject("Flow").AddComponent<PerformUseInteractible>();
            var prisoner = new GameObject("Prisoner").AddComponent<PrisonerInstance>();
            prisoner.SetNode(game[1, 0]);
            game.Map.AddEntity(prisoner);
            var interactible = game.Map.SpawnProp(Deserializer.Load<TacticMapFactory>(), game[0, 1]).AddModule<Interactible>();
            var invocation = Alice(game, Deserializer.Load<VehicleSheet>(), Deserializer.Load<Status>());

            Assert.Equal(1, game.Map.GetPrisonersToTRescuedCount());
            // Targeting the prisoner rescues it, with Marco, the user, as rescuer; the count of
            // prisoners to rescue goes from 1 to 0.
            game.Use(invocation, marco, game[1, 0]);
            Assert.True(prisoner.Rescued);
            Assert.Same(marco, prisoner.Rescuer);
            Assert.Equal(0, game.Map.GetPrisonersToTRescuedCount());

            // Targeting the interactible prop activates it with Marco as activator. With the
            // prisoner rescued, the prop used and no slug on the map, nothing is left to target.
            game.Use(invocation, marco, game[0, 1]);
            Assert.Same(marco, interactible.Activator);
            Assert.False(invocation.CanUse(game.Map, marco));
        }

        [Fact]
        public void MultitaskSaPostProcessor_GivesAnActionForTheFirstActionOfTheTurn()
        {
            var game = new Game();
            var user = game.Unit("Ann", 0, 0);
            var multitask = Deserializer.Load<Ability>();
            var maxitask = Deserializer.Load<Ability>();
            PostProcessors(game, Deserializer.Load<MultitaskSaPostProcessor>(("_multitask", multitask), ("_maxitask", maxitask), ("_applyBonusAction", Deserializer.Load<ApplyBonusAction>())));
            var plain = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[0]);
            var attack = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[] { new AttackTests.Kit().Effect<OrientedAttackEffect>() });
            user.AddAbility(multitask);

            // Ann has one action; with multitask her first action of the turn, a non-attack, gives
            // one back (1 - 1 + 1 = 1), so a second use goes through and leaves 0.
            game.Use(plain, user, game[1, 0]);
            Assert.Equal(1, user.AttackPoints);
            Assert.NotNull(game.Use(plain, user, game[1, 0]));
            Assert.Equal(0, user.AttackPoints);

            game.Flow.NewTurn();
            PlayerLoop.RunUntilIdle();
            // When the turn's first action is an attack, multitask alone gives nothing back.
            game.Use(attack, user, game[1, 0]);
            Assert.Equal(0, user.AttackPoints);

            game.Flow.NewTurn();
            PlayerLoop.RunUntilIdle();
            // With maxitask as well, a first attack also gives the action back.
            user.AddAbility(maxitask);
            game.Use(attack, user, game[1, 0]);
            Assert.Equal(1, user.AttackPoints);
        }

        [Fact]
        public void ElectricMinesSaPostProcessor_GivesItsBonusesInsideAMineArea()
        {
            var game = new Game();
            var user = game.Unit("Nadia", 0, 0, actions: 2);
            var energize = Deserializer.Load<Ability>();
            var dynamize = Deserializer.Load<Ability>();
            // Uses of energize and dynamize are counted in this AbilityUsesCount.
            var uses = Deserializer.Load<AbilityUsesCount>(("_flow", game.Flow));
            PostProcessors(game, Deserializer.Load<ElectricMinesSaPostProcessor>(("_abilityUsesCount", uses), ("_aoeComputer", Deserializer.Load<AoeComputer>()),
                ("_energize", energize), ("_applyBonusAction", Deserializer.Load<ApplyBonusAction>()), ("_dynamize", dynamize), ("_applyBonusMovement", Deserializer.Load<ApplyBonusMovement>())));
            var action = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[0]);
            user.AddAbility(energize);
            user.AddAbility(dynamize);
            // A mine at (3, 3) is too far from the user at (0, 0) to count, so the first use
            // leaves 2 - 1 = 1 action and no movement.
            game.Map.SpawnProp(Deserializer.Load<TacticMapFactory>(), game[3, 3]).AddModule<ElectricMine>();

            game.Use(action, user, game[1, 0]);
            Assert.Equal(1, user.AttackPoints);
            Assert.Equal(0, user.MovementPoints);

            // A mine at (0, 1) puts the user inside its area: energize gives an action back (1 - 1
            // + 1 = 1), dynamize gives 3 movement points, and each is counted as used once.
            game.Map.SpawnProp(Deserializer.Load<TacticMapFactory>(), game[0, 1]).AddModule<ElectricMine>();
            game.Use(action, user, game[1, 0]);
            Assert.Equal(1, user.AttackPoints);
            Assert.Equal(3, user.MovementPoints);
            Assert.Equal(1, uses.GetAbilityUsedCount(user, energize));
            Assert.Equal(1, uses.GetAbilityUsedCount(user, dynamize));
            // Its last action spent, the unit acts again with the one energize gave.
            Assert.NotNull(game.Use(action, user, game[1, 0]));
        }

        [Fact]
        public void KillAssistsFlowPostProcessor_RemovesTheAssistsWhoseUnitIsGone()
        {
            var game = new Game();
            var fio = game.Unit("Fio", 0, 0);
            Characters.CharacterSheet Sheet(string name) => Deserializer.Load<Characters.CharacterSheet>(("_displayName", name), ("_maxHealth", 3));
            var (nadia, bot, gunbot, marco) = (Sheet("Nadia"), Sheet("Bot"), Sheet("Gunbot"), Sheet("Marco"));
            var slugSheet = Deserializer.Load<VehicleSheet>();
            var slug = new GameObject("Slug").AddComponent<VehicleInstance>();
            slug.Init(slugSheet);
            slug.SetNode(game[0, 2]);
            game.Map.AddEntity(slug);
            var invocation = Alice(game, slugSheet, Deserializer.Load<Status>());
            game.Use(invocation, fio, game[0, 2]);
            game.Map.TryFindCharacterOnNode(game[0, 2], out var alice);
            // Two living bots, and a third killed before the level ends.
            var bots = new[] { game.Unit("Bot", 1, 0, sheet: bot), game.Unit("Gunbot", 2, 0, sheet: gunbot), game.Unit("Bot", 3, 0, sheet: bot) };
            bots[2].KillImmediate();
            // Alice is tied to the Marco sheet and the bots to the Nadia sheet; Game.Nested fills
            // the post-processor's nested SAlice and SBots values by field name.
            var kill = Deserializer.Load<KillAssistsFlowPostProcessor>(("_flow", game.Flow), ("_playerParty", game.Players),
                ("_alice", Game.Nested<KillAssistsFlowPostProcessor>("SAlice", ("marco", marco), ("alice", alice.Sheet))),
                ("_bots", Game.Nested<KillAssistsFlowPostProcessor>("SBots", ("nadia", nadia), ("bots", new List<Characters.CharacterSheet> { bot }),
                    ("gunbot", Deserializer.Load<GunbotDestroyedAttackPostProcessor>(("_gunbot", gunbot), ("_playerParty", game.Players), ("_flow", game.Flow))))));
            // The kill post-processor is the flow's only flow post-processor at level end.
            game.Flow.Set("_flowPostProcessors", new List<FlowPostProcessor> { kill });

            var nadiaUnit = game.Unit("Nadia", 4, 4, sheet: nadia);
            // No unit has the Marco sheet, so Alice leaves and the slug is emptied; Nadia is
            // alive, so the living bots stay, and the killed bot is not among the party's
            // instances.
            PlayerLoop.Run(game.Flow.EndLevel());
            Assert.Equal(new[] { fio, bots[0], bots[1], nadiaUnit }, game.Players.AllInstances);
            Assert.Null(slug.Occupant);

            // Once Nadia is dead, the next level end removes both bots, the gunbot included, which
            // is left dead; only Fio and Nadia remain listed.
            nadiaUnit.KillImmediate();
            PlayerLoop.Run(game.Flow.EndLevel());
            PlayerLoop.RunUntilIdle();
            Assert.Equal(new[] { fio, nadiaUnit }, game.Players.AllInstances);
            Assert.False(bots[1].Alive);
        }

        [Fact]
        public void HasSpecialEffectTutorialCondition_FollowsTheSelectedActionOnceValidated()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var turn = ScriptableObject.CreateInstance<SetDirectionEffect>();
            var action = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[] { turn });
            // The condition reads the game's selected unit, action and context and looks for the
            // listed effects in the selected action; _ignoreIfNoSpecialAction is off.
            var condition = Deserializer.Load<HasSpecialEffectTutorialCondition>(("_selectedCharacter", game.SelectedUnit), ("_selectedAction", game.SelectedAction),
                ("_context", game.SelectedContext), ("_effects", new List<SpecialActionEffect> { turn }), ("_ignoreIfNoSpecialAction", false));

            // Nothing is selected yet.
            Assert.False(condition.IsMet());
            // Aiming selects an action that holds the listed effect and leaves its context
            // validated, so the condition is met.
            var context = game.Aim(action, user, game[1, 0]);
            Assert.True(condition.IsMet());

            // An unvalidated context does not meet the condition.
            context.validated = false;
            Assert.False(condition.IsMet());
            context.validated = true;
            // A list that names an effect the action lacks does not meet it either.
            condition.Set("_effects", new List<SpecialActionEffect> { ScriptableObject.CreateInstance<PopTargetEffect>() });
            Assert.False(condition.IsMet());
            // Once the action has run, the flow no longer points at it.
            condition.Set("_effects", new List<SpecialActionEffect> { turn });
            PlayerLoop.Run(game.Flow.PerformSpecialAction(context));
            Assert.False(condition.IsMet());
        }
    }
}
