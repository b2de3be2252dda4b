/*
 * Checks special-action effects that put props on the tactic map or act through them: trampolines,
 * interactibles, electric mines, after-images, vigilance, gunbots, movement and action bonuses,
 * overridden areas and nanite clouds. Each test sets units on a Game grid and loads the effect
 * with its fields given by name. It then runs game.Use from a user to one or more target tiles and
 * reads the map, the units and the returned context. When a test needs mines in place beforehand,
 * they are laid directly through the hypertension post-processor.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;
using Xunit;
using static Rentetor.MetalSlug.Tests.SpecialActionTests;

namespace Rentetor.MetalSlug.Tests
{
    public class PropsTests
    {
        /// <summary>
        /// Each test instance loads its own factory and prop table, and that test's effects and
        /// helpers all use these two.
        /// </summary>
        readonly TacticMapFactory _factory = Load<TacticMapFactory>();
        readonly PropModuleConfigTable _table = Load<PropModuleConfigTable>();
        /// <summary>
        /// The centre tile and its four direct neighbours, five tiles in all.
        /// </summary>
        static readonly List<Vector2Int> Cross = new List<Vector2Int> { Vector2Int.zero, Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left };

        /// <summary>
        /// Passes the name and value pairs to Deserializer.Load.
        /// </summary>
        static T Load<T>(params (string, object)[] fields) where T : ScriptableObject => Deserializer.Load<T>(fields);

        /// <summary>
        /// An action with one target, whose distance runs from min to max, holding the given
        /// effects.
        /// </summary>
        static SpecialAction Action(int min, int max, params SpecialActionEffect[] effects)
            => SpecialActionTests.Action(new[] { Distance(min, max) }, effects);

        /// <summary>
        /// Allows at most maxMines mines, 3 by default, built from the shared factory and table.
        /// </summary>
        HypertensionAttackPostProcessor Hypertension(int maxMines = 3)
            => Load<HypertensionAttackPostProcessor>(("_factory", _factory), ("_propTable", _table), ("_maxMines", maxMines));

        /// <summary>
        /// Runs SpawnMine to its end through PlayerLoop.Run, so the mine is on the map when the
        /// call returns.
        /// </summary>
        static void Mine(Game game, HypertensionAttackPostProcessor hypertension, CharacterInstance owner, int x, int y)
            => PlayerLoop.Run(hypertension.SpawnMine(game.Map, owner, game[x, y], false, false, null));

        [Fact]
        public void SpawnTrampoline_ReplacesTheTrampolineOnTheMap()
        {
            var game = new Game();
            // Two actions, so the same action can be used twice.
            var user = game.Unit("Ann", 0, 0, actions: 2);
            var action = Action(1, 3, Load<SpawnTrampolineEffect>(("_tacticmapFactory", _factory), ("_propTable", _table), ("_maxUses", 3)));

            game.Use(action, user, game[1, 0]);
            var first = game.Map.Props.Single().Modules.OfType<Trampoline>().Single();
            // A second use elsewhere must still leave a single trampoline.
            game.Use(action, user, game[0, 2]);

            // The first trampoline is turned off rather than kept alongside the new one.
            Assert.False(first.Active);
            Assert.Equal(1, game.Map.CountPropModules<Trampoline>());
            Assert.True(game.Map.TryFindPropModule(game[0, 2], out Trampoline trampoline));
            Assert.True(trampoline.Revealed && trampoline.MaxUses == 3);
        }

        [Fact]
        public void ActivateInteractible_ActivatesThePropButNotAnAimedOne()
        {
            var game = new Game();
            var user = game.Unit("Ann", 0, 0, actions: 2);
            var interactible = game.Map.SpawnProp(_factory, game[2, 0]).AddModule<Interactible>();
            var aimed = game.Map.SpawnProp(_factory, game[0, 2]).AddModule<AimedInteractible>();
            // _contextReference ties the effect to the game's interactible context.
            var action = Action(1, 3, Load<ActivateInteractibleEffect>(("_contextReference", game.InteractibleContext)));

            game.Use(action, user, game[2, 0]);
            // The aimed interactible at (0,2) is targeted too but must not react.
            game.Use(action, user, game[0, 2]);

            Assert.Equal(user, interactible.Activator);
            Assert.False(interactible.CanBeActivated);
            Assert.Equal(0, aimed.Activations);
            // Only the untouched aimed interactible stays activable.
            Assert.Equal(1, game.Map.CountActivableInteractibles());
        }

        [Fact]
        public void SpawnElectricMine_LaysAMineOwnedByTheUserUpToItsLimit()
        {
            var game = new Game();
            // Four actions cover the four uses below.
            var user = game.Unit("Ann", 0, 0, actions: 4);
            // A limit of two mines.
            var action = Action(1, 3, Load<SpawnElectricMineEffect>(("_hypertension", Hypertension(2)), ("_mineAnim", "drop")));

            game.Use(action, user, game[1, 0]);
            Assert.True(game.Map.TryFindPropModule(game[1, 0], out ElectricMine first));
            Assert.True(first.TryGetOwner(game.Map, out var owner) && owner == user);
            Assert.Equal("drop", first.CurrentAnimation);
            // The mine does not take the node, so it still counts as free.
            Assert.True(game.Map.IsNodeFree(game[1, 0]));

            // No second mine on a mined tile; a third of the user's takes its oldest off.
            game.Use(action, user, game[1, 0]);
            Assert.Equal(1, game.Map.CountPropModules<ElectricMine>());
            game.Use(action, user, game[2, 0]);
            // This is the user's third mine with a limit of two: (1,0) goes, and (2,0) and (3,0)
            // remain.
            game.Use(action, user, game[3, 0]);
            Assert.False(first.Active);
            Assert.Equal(2, game.Map.CountPropModules<ElectricMine>());
        }

        [Fact]
        public void MoveElectricMine_MovesTheMineAndKeepsItsOwner()
        {
            var game = new Game();
            var user = game.Unit("Ann", 0, 0);
            var ally = game.Unit("Fio", 4, 4);
            var hypertension = Hypertension();
            // The mine belongs to the ally, not to the user who will move it.
            Mine(game, hypertension, ally, 1, 0);
            var effect = Load<MoveElectricMineEffect>(("_hypertension", hypertension), ("_outAnim", "out"));

            // Two targets, both 1 to 3 away: the mine's tile (1,0) first, then its new tile (3,0).
            game.Use(SpecialActionTests.Action(new[] { Distance(1, 3), Distance(1, 3) }, new SpecialActionEffect[] { effect }), user, game[1, 0], game[3, 0]);

            Assert.Equal(1, game.Map.CountPropModules<ElectricMine>());
            Assert.True(game.Map.TryFindPropModule(game[3, 0], out ElectricMine moved));
            // Moving keeps the ally as the owner.
            Assert.True(moved.TryGetOwner(game.Map, out var owner) && owner == ally);
            Assert.Equal("out", moved.CurrentAnimation);
        }

        [Fact]
        public void SpawnAfterImage_SpawnsAfterImagesAndRunsBonusesBelowTheThreshold()
        {
            var game = new Game();
            // Three actions for three uses.
            var user = game.Unit("Leona", 0, 0, actions: 3);
            var sheet = Load<CharacterSheet>(("_displayName", "AfterImage"), ("_maxHealth", 1));
            // At most two after-images are alive; the bonus threshold below is also two.
            var afterImages = Load<AfterImagePathPostProcessor>(("_afterImageSheet", sheet), ("_maxAfterImages", 2));
            var modifiers = Load<Modifiers>(("_modifiers", new List<ModifierImplementation> { new ModifierImplementation() }));
            var bonus = Load<SpawnElectricMineEffect>(("_hypertension", Hypertension()));
            var action = Action(1, 3, Load<SpawnAfterImageEffect>(("_afterImagePathPostProcessor", afterImages), ("_modifiers", modifiers),
                ("_bonusThreshold", 2), ("_afterImage", sheet), ("_playerParty", game.Players), ("_bonusEffects", new List<SpecialActionEffect> { bonus })));

            game.Use(action, user, game[1, 0]);
            Assert.True(game.Map.TryFindCharacterOnNode(game[1, 0], out var first));
            // Going from (0,0) to (1,0) leaves the after-image facing Right, with the given sheet
            // and the players' party.
            Assert.Equal((sheet, game.Players, EDirection.Right), (first.Sheet, first.Party, first.CurrentDirection));
            Assert.True(first.ContainsModifiersIgnorePreview(modifiers));
            // One after-image is below the threshold of two: the bonus runs; with two it does not.
            Assert.True(game.Map.HasPropModule<ElectricMine>(game[1, 0]));
            // This second after-image makes two, which reaches the threshold, so no bonus mine
            // appears at (0,2).
            game.Use(action, user, game[0, 2]);
            Assert.False(game.Map.HasPropModule<ElectricMine>(game[0, 2]));

            // A third after-image makes the oldest vanish.
            game.Use(action, user, game[2, 0]);
            Assert.False(first.Alive || game.Map.TryFindCharacterOnNode(game[1, 0], out _));
            // Two after-images with the sheet remain.
            Assert.Equal(2, game.Players.CountUnitsWithSheet(sheet));
        }

        [Fact]
        public void VigilanceAoeFeedback_ShowsTheWatchedAreaThroughWalls()
        {
            var game = new Game();
            // Ralf stands at (2,0) with an obstacle right above him at (2,1).
            var user = game.Unit("Ralf", 2, 0);
            game.Map.SpawnProp(_factory, game[2, 1]).AddModule<Obstacle>();
            var vigilance = Load<VigilancePathPreProcessor>(("_aoeComputer", Load<AoeComputer>()));

            // Aiming at (2,3) previews the watched area.
            var context = game.Use(Action(1, 3, Load<VigilanceAoeFeedback>(("_preProcessor", vigilance))), user, game[2, 3]);

            // The preview lists 9 nodes and includes (2,2), behind the obstacle.
            Assert.True(context.aoe.Count == 9 && context.aoe.Contains(game[2, 2]));
            // Out of the preview, the obstacle hides what stands behind it.
            var inSight = new List<Node>();
            // Filling for facing Up, with the last argument false, gives the in-sight set: (2,2)
            // is blocked, while (1,1), beside the obstacle, is seen.
            vigilance.FillNodesInVigilance(game.Map, user, EDirection.Up, inSight, false);
            Assert.DoesNotContain(game[2, 2], inSight);
            Assert.Contains(game[1, 1], inSight);
        }

        [Fact]
        public void DetonateElectricMines_EachMineHitsTheEnemiesAroundIt()
        {
            var game = new Game();
            var user = game.Unit("Ann", 0, 0);
            // The gun's ammo is checked afterwards to show the mines cost the user none.
            var gun = AttackTests.Gun(user);
            var ally = game.Unit("Fio", 1, 2);
            var near = game.Unit("Raider", 2, 3, enemy: true);
            var onMine = game.Unit("Raider", 4, 4, enemy: true);
            // near stands next to the mine at (2,2), onMine on the mine at (4,4), and far next to
            // neither; the ally at (1,2) is also next to (2,2).
            var far = game.Unit("Raider", 0, 4, enemy: true);
            var hypertension = Hypertension();
            Mine(game, hypertension, user, 2, 2);
            Mine(game, hypertension, user, 4, 4);
            // Attacks hit in the cross pattern around each mine.
            var kit = new AttackTests.Kit(Cross.ToArray());
            var landMine = Load<LandMinePathPostProcessor>(("_attackFactory", kit.Factory), ("_attackManager", kit.Manager));

            var context = game.Use(Action(1, 1, Load<DetonateElectricMinesEffect>(("_landmine", landMine), ("_attackFactory", kit.Factory))), user, game[1, 0]);

            Assert.Equal(0, game.Map.CountPropModules<ElectricMine>());
            // The enemies in a mine's cross drop from 10 to 7, three damage, as the previews show;
            // the ally and the far enemy keep 10.
            Assert.Equal(new[] { 7, 7, 10, 10 }, new[] { near.HP, onMine.HP, far.HP, ally.HP });
            // The mines' owner spends no ammo on them.
            Assert.Equal(5, gun.CurrentAmmo);
            // The preview showed every mine's attack at once.
            Assert.Equal(new[] { 3, 3 }, new[] { context.previewedDamages[near], context.previewedDamages[onMine] });
            Assert.False(context.previewedDamages.ContainsKey(ally));
        }

        [Fact]
        public void GunbotSelfDestruct_DestroysTheGunbotAndTakesItAway()
        {
            var game = new Game();
            var sheet = Load<CharacterSheet>(("_displayName", "Gunbot"), ("_maxHealth", 4));
            var gunbot = game.Unit("Gunbot", 1, 1, sheet: sheet);
            // _gunbot gives the sheet the post-processor takes as the gunbot's.
            var postProcessor = Load<GunbotDestroyedAttackPostProcessor>(("_gunbot", sheet), ("_playerParty", game.Players), ("_flow", game.Flow));

            // The gunbot is the user and targets a neighbouring tile.
            var context = game.Use(Action(1, 1, Load<GunbotSelfDestructEffect>(("_anim", "boom"), ("_postProcessor", postProcessor))), gunbot, game[1, 2]);

            // The preview shows its whole health, 4, as damage to itself.
            Assert.Equal(4, context.previewedDamages[gunbot]);
            Assert.False(gunbot.Alive);
            Assert.Equal("boom", gunbot.View.CurrentAnimation);
            // It leaves both the map and the player party.
            Assert.False(game.Map.Entities.Contains(gunbot) || game.Players.AllInstances.Contains(gunbot));
        }

        /// <summary>
        /// (2,3) lies next to the mine at (2,2); (0,0) is outside its area.
        /// </summary>
        [Theory]
        [InlineData(2, 3, true)]
        [InlineData(0, 0, false)]
        public void EnergizeAndDynamize_GrantTheirBonusOnlyFromAMineArea(int x, int y, bool inArea)
        {
            var game = new Game();
            var user = game.Unit("Ann", x, y);
            // The mine belongs to Fio, not to the user, and still counts.
            Mine(game, Hypertension(), game.Unit("Fio", 4, 4), 2, 2);
            var computer = Load<AoeComputer>();
            var energize = Load<EnergizeEffect>(("_bonusActionPoints", 2), ("_aoeComputer", computer), ("_applyBonusAction", Load<ApplyBonusAction>()));
            var dynamize = Load<DynamizeEffect>(("_bonusMovementPoints", 3), ("_aoeComputer", computer), ("_applyBonusMovement", Load<ApplyBonusMovement>()));
            // The points before use, for comparison.
            var (actions, moves) = (user.AttackPoints, user.MovementPoints);

            // One action holds both effects and is aimed one tile to the right.
            game.Use(Action(1, 1, energize, dynamize), user, game[x + 1, y]);

            // The action took one of the unit's actions; in the area it gets two back, and can act again.
            Assert.Equal(inArea ? (actions + 1, moves + 3) : (actions - 1, moves), (user.AttackPoints, user.MovementPoints));
            // A second plain action succeeds only where the bonus was given.
            Assert.Equal(inArea, game.Use(Action(1, 1), user, game[x + 1, y]) != null);
        }

        [Fact]
        public void OverrideAoE_TheActionsAttacksHitTheOverridingArea()
        {
            var game = new Game();
            var user = game.Unit("Ben", 0, 0);
            var target = game.Unit("Raider", 2, 0, enemy: true);
            var beside = game.Unit("Raider", 2, 1, enemy: true);
            var reference = Load<AoEPatronReference>();
            var kit = new AttackTests.Kit();
            // The factory and the effect share one reference, so the effect's area reaches the
            // attack the factory builds.
            kit.Factory.Set("_overrideAoe", reference);
            var effect = Load<OverrideAoEEffect>(("_overridenAoe", Load<AoEPatron>(("_nodes", Cross))), ("_overrideAoEReference", reference),
                ("_aoeDescriptor", Load<AoEPatronDescriptor>()), ("_description", "Hits [AOE]"));
            // The override effect comes before the attack in the action.
            var action = Action(1, 2, effect, kit.Effect<OrientedAttackEffect>());

            // [AOE] is replaced by the described pattern, here the five tiles of Cross.
            Assert.Equal("Hits an area of 5 tiles", effect.GetDescription().description);
            game.Use(action, user, game[2, 0]);

            // Both the target at (2,0) and the raider beside it at (2,1) take 3 damage, from 10 to
            // 7.
            Assert.Equal(new[] { 7, 7 }, new[] { target.HP, beside.HP });
            // The reference is emptied once the action is done.
            Assert.False(reference.HasValue);
        }

        [Fact]
        public void TriggerGuerillaPostProcess_GivesTheUserItsMovementAtOnce()
        {
            var game = new Game();
            var user = game.Unit("Ralf", 0, 0);
            var guerrilla = Load<Ability>(("_displayName", "Guerrilla"));
            var postProcessor = Load<GuerrillaPostProcessor>(("_guerrilla", guerrilla), ("_bonusMovementPoints", 2), ("_applyBonusMovement", Load<ApplyBonusMovement>()));
            var effect = Load<TriggerGuerillaPostProcessEffect>(("_guerillaPostProcessor", postProcessor), ("_guerrilla", guerrilla), ("_formatter", Load<Formatter>()));
            // The points before use, for comparison.
            int points = user.MovementPoints;

            // The description wraps the ability's name in an Ability style tag.
            Assert.Equal("Trigger <style=\"Ability\">Guerrilla</style>", effect.GetDescription().description);
            game.Use(Action(1, 1, effect), user, game[1, 0]);

            // The two movement points arrive during the action itself.
            Assert.Equal(points + 2, user.MovementPoints);
        }

        [Fact]
        public void SpawnNanitesCloud_CoversTheAreaAndMindControlsTheEnemiesInIt()
        {
            var game = new Game();
            var user = game.Unit("Nadia", 0, 0);
            var ally = game.Unit("Fio", 2, 3);
            var enemy = game.Unit("Raider", 2, 2, enemy: true);
            var outside = game.Unit("Raider", 4, 4, enemy: true);
            // A cloud is already at (3,2), inside the cross around (2,2).
            var existing = _table.SpawnNanites(game.Map.SpawnProp(_factory, game[3, 2]), 5);
            var mindControl = Load<Status>(("_displayName", "Mind Control"));
            // Clouds cover the Cross around the target, and mind control comes from the user.
            var effect = Load<SpawnNanitesCloudEffect>(("_factory", _factory), ("_propFactory", _table), ("_mindControl", mindControl), ("_aoe", Load<AoEPatron>(("_nodes", Cross))));

            // An oriented attack in the same action makes the clouds play their attack.
            var context = game.Use(Action(1, 4, effect, new AttackTests.Kit().Effect<OrientedAttackEffect>()), user, game[2, 2]);

            // Five area tiles and five clouds, with the existing cloud at (3,2) among the five.
            Assert.Equal((5, 5), (context.aoe.Count, game.Map.CountPropModules<NanitesCloud>()));
            Assert.True(game.Map.TryFindPropModule(game[2, 3], out NanitesCloud spawned));
            Assert.True(spawned.Instance.Revealed && spawned.Instance.Looping);
            // The action attacks: every cloud of the area plays its attack, the one already there too.
            Assert.Equal("attack", existing.Instance.CurrentAnimation);
            Assert.Equal(user, enemy.GetStatusSource(mindControl));
            // The ally in the area and the enemy outside it get no status.
            Assert.False(ally.HasStatus(mindControl) || outside.HasStatus(mindControl));

            // The new clouds last a turn; the older one stays.
            game.Flow.NewTurn();
            // After a new turn, only the cloud that was there before remains.
            Assert.True(game.Map.CountPropModules<NanitesCloud>() == 1 && existing.Active);
        }
    }
}
