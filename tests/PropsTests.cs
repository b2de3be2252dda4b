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
        readonly TacticMapFactory _factory = Deserializer.Load<TacticMapFactory>();
        readonly PropModuleConfigTable _table = Deserializer.Load<PropModuleConfigTable>();

        static SpecialAction Action(SpecialActionEffect effect, int min = 1, int max = 3)
            => SpecialActionTests.Action(new[] { Distance(min, max) }, new[] { effect });

        [Fact]
        public void SpawnTrampoline_ReplacesTheTrampolineOnTheMap()
        {
            var game = new Game();
            var user = game.Unit("Eri", 0, 0);
            var effect = Deserializer.Load<SpawnTrampolineEffect>(("_tacticmapFactory", _factory), ("_propTable", _table), ("_maxUses", 3));
            var action = Action(effect);

            game.Use(action, user, game[1, 0]);
            var first = game.Map.Props.Single().Modules.OfType<Trampoline>().Single();
            game.Use(action, user, game[0, 2]);

            Assert.False(first.Active);
            Assert.False(game.Map.HasPropModule<Trampoline>(game[1, 0]));
            Assert.True(game.Map.TryFindPropModule(game[0, 2], out Trampoline trampoline));
            Assert.Equal(1, game.Map.CountPropModules<Trampoline>());
            Assert.Equal(3, trampoline.RemainingUses);
            Assert.True(trampoline.Revealed);
        }

        [Fact]
        public void ActivateInteractible_ActivatesTheTargetedProp()
        {
            var game = new Game();
            var user = game.Unit("Eri", 0, 0);
            var reference = Deserializer.Load<InteractibleContextReference>();
            reference.SetObject(new InteractibleContext { tacticMap = game.Map, user = user });
            var interactible = game.Map.SpawnProp(_factory, game[2, 0]).AddModule<Interactible>();
            var action = Action(Deserializer.Load<ActivateInteractibleEffect>(("_contextReference", reference)));

            Assert.Equal(1, game.Map.CountActivableInteractibles());
            game.Use(action, user, game[2, 0]);

            Assert.Equal(1, interactible.Activations);
            Assert.Equal(user, interactible.Activator);
            Assert.False(interactible.CanBeActivated);
            Assert.Equal(0, game.Map.CountActivableInteractibles());
        }

        HypertensionAttackPostProcessor Hypertension(int maxMines = 3)
            => Deserializer.Load<HypertensionAttackPostProcessor>(("_factory", _factory), ("_propTable", _table), ("_maxMines", maxMines));

        [Fact]
        public void SpawnElectricMine_LaysAMineOwnedByTheUserUpToItsLimit()
        {
            var game = new Game();
            var user = game.Unit("Eri", 0, 0);
            var action = Action(Deserializer.Load<SpawnElectricMineEffect>(("_hypertension", Hypertension(2)), ("_mineAnim", "drop")));

            game.Use(action, user, game[1, 0]);
            Assert.True(game.Map.TryFindPropModule(game[1, 0], out ElectricMine first));
            Assert.True(first.TryGetOwner(game.Map, out var owner));
            Assert.Equal(user, owner);
            Assert.Equal("drop", first.CurrentAnimation);
            // A mine does not take up its node.
            Assert.True(game.Map.IsNodeFree(game[1, 0]));

            // No second mine on a mined node; a third of the user's takes its oldest off.
            game.Use(action, user, game[1, 0]);
            Assert.Equal(1, game.Map.CountPropModules<ElectricMine>());
            game.Use(action, user, game[2, 0]);
            game.Use(action, user, game[3, 0]);
            Assert.False(game.Map.HasPropModule<LandMine>(game[1, 0]));
            Assert.True(game.Map.HasPropModule<ElectricMine>(game[2, 0]));
            Assert.True(game.Map.HasPropModule<ElectricMine>(game[3, 0]));
        }

        [Fact]
        public void MoveElectricMine_MovesTheMineAndKeepsItsOwner()
        {
            var game = new Game();
            var user = game.Unit("Eri", 0, 0);
            var ally = game.Unit("Fio", 4, 4);
            var hypertension = Hypertension();
            PlayerLoop.Run(hypertension.SpawnMine(game.Map, ally, game[1, 0], false, false, null));
            var effect = Deserializer.Load<MoveElectricMineEffect>(("_hypertension", hypertension), ("_inAnim", "in"), ("_outAnim", "out"));
            var action = SpecialActionTests.Action(new[] { Distance(1, 3), Distance(1, 3) }, new SpecialActionEffect[] { effect });

            game.Use(action, user, game[1, 0], game[3, 0]);

            Assert.False(game.Map.HasPropModule<ElectricMine>(game[1, 0]));
            Assert.True(game.Map.TryFindPropModule(game[3, 0], out ElectricMine moved));
            Assert.True(moved.TryGetOwner(game.Map, out var owner));
            Assert.Equal(ally, owner);
            Assert.Equal("out", moved.CurrentAnimation);
            Assert.Equal(1, game.Map.CountPropModules<ElectricMine>());
        }

        [Fact]
        public void SpawnAfterImage_SpawnsAfterImagesAndRunsBonusesBelowTheThreshold()
        {
            var game = new Game();
            var user = game.Unit("Leona", 0, 0);
            var sheet = Deserializer.Load<CharacterSheet>(("_displayName", "AfterImage"), ("_maxHealth", 1));
            var afterImages = Deserializer.Load<AfterImagePathPostProcessor>(("_afterImageSheet", sheet), ("_maxAfterImages", 2));
            var modifiers = Deserializer.Load<Modifiers>(("_modifiers", new List<ModifierImplementation> { new ModifierImplementation() }));
            var bonus = Deserializer.Load<SpawnElectricMineEffect>(("_hypertension", Hypertension()));
            var action = Action(Deserializer.Load<SpawnAfterImageEffect>(("_afterImagePathPostProcessor", afterImages), ("_modifiers", modifiers),
                ("_bonusThreshold", 2), ("_afterImage", sheet), ("_playerParty", game.Players), ("_bonusEffects", new List<SpecialActionEffect> { bonus })));

            game.Use(action, user, game[1, 0]);
            Assert.True(game.Map.TryFindCharacterOnNode(game[1, 0], out var first));
            Assert.Equal(sheet, first.Sheet);
            Assert.Equal(game.Players, first.Party);
            Assert.Equal(EDirection.Right, first.CurrentDirection);
            Assert.True(first.ContainsModifiersIgnorePreview(modifiers));
            // One after-image is below the threshold of two: the bonus runs.
            Assert.True(game.Map.HasPropModule<ElectricMine>(game[1, 0]));

            game.Use(action, user, game[0, 2]);
            Assert.False(game.Map.HasPropModule<ElectricMine>(game[0, 2]));

            // A third after-image makes the oldest vanish.
            game.Use(action, user, game[2, 0]);
            Assert.False(first.Alive);
            Assert.False(game.Map.TryFindCharacterOnNode(game[1, 0], out _));
            Assert.Equal(2, game.Players.CountUnitsWithSheet(sheet));
        }

        [Fact]
        public void VigilanceAoeFeedback_ShowsTheWatchedAreaThroughWalls()
        {
            var game = new Game();
            var user = game.Unit("Ralf", 2, 0);
            game.Map.SpawnProp(_factory, game[2, 1]).AddModule<Obstacle>();
            var vigilance = Deserializer.Load<VigilancePathPreProcessor>(("_aoeComputer", Deserializer.Load<AoeComputer>()));
            var action = Action(Deserializer.Load<VigilanceAoeFeedback>(("_preProcessor", vigilance)));

            var context = game.Use(action, user, game[2, 3]);

            Assert.Equal(9, context.aoe.Count);
            Assert.Contains(game[2, 2], context.aoe);
            Assert.DoesNotContain(game[2, 0], context.aoe);
            // Out of the preview, the obstacle hides what stands behind it.
            var inSight = new List<Node>();
            vigilance.FillNodesInVigilance(game.Map, user, EDirection.Up, inSight, false);
            Assert.DoesNotContain(game[2, 2], inSight);
            Assert.Contains(game[1, 1], inSight);
        }

        [Fact]
        public void DetonateElectricMines_EachMineHitsTheEnemiesAroundIt()
        {
            var game = new Game();
            var user = game.Unit("Eri", 0, 0);
            var ally = game.Unit("Fio", 1, 2);
            var near = game.Unit("Rebel", 2, 3, enemy: true);
            var onMine = game.Unit("Rebel", 4, 4, enemy: true);
            var far = game.Unit("Rebel", 0, 4, enemy: true);
            var hypertension = Hypertension();
            PlayerLoop.Run(hypertension.SpawnMine(game.Map, user, game[2, 2], false, false, null));
            PlayerLoop.Run(hypertension.SpawnMine(game.Map, user, game[4, 4], false, false, null));
            var kit = new AttackTests.Kit(Vector2Int.zero, Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left);
            var landMine = Deserializer.Load<LandMinePathPostProcessor>(("_attackFactory", kit.Factory), ("_attackManager", kit.Manager));
            var action = Action(Deserializer.Load<DetonateElectricMinesEffect>(("_landmine", landMine), ("_attackFactory", kit.Factory)), 1, 1);

            var context = game.Use(action, user, game[1, 0]);

            Assert.Equal(0, game.Map.CountPropModules<ElectricMine>());
            Assert.Equal(new[] { 7, 7, 10, 10 }, new[] { near.HP, onMine.HP, far.HP, ally.HP });
            // The preview showed every mine's attack at once.
            Assert.Equal(3, context.previewedDamages[near]);
            Assert.Equal(3, context.previewedDamages[onMine]);
            Assert.False(context.previewedDamages.ContainsKey(ally));
        }

        [Fact]
        public void GunbotSelfDestruct_DestroysTheGunbotAndTakesItAway()
        {
            var game = new Game();
            var sheet = Deserializer.Load<CharacterSheet>(("_displayName", "Gunbot"), ("_maxHealth", 4));
            var gunbot = game.Unit("Gunbot", 1, 1, sheet: sheet);
            var postProcessor = Deserializer.Load<GunbotDestroyedAttackPostProcessor>(("_gunbot", sheet), ("_playerParty", game.Players), ("_flow", game.Flow));
            var action = Action(Deserializer.Load<GunbotSelfDestructEffect>(("_anim", "boom"), ("_postProcessor", postProcessor)), 1, 1);

            var context = game.Use(action, gunbot, game[1, 2]);

            Assert.Equal(4, context.previewedDamages[gunbot]);
            Assert.False(gunbot.Alive);
            Assert.Equal("boom", gunbot.View.CurrentAnimation);
            Assert.False(game.Map.Entities.Contains(gunbot));
            Assert.DoesNotContain(gunbot, game.Players.AllInstances);
        }

        /// <summary>A map with one mine at (2, 2), laid by an ally, and the user on the given tile.</summary>
        (Game, CharacterInstance) MinedMap(int x, int y)
        {
            var game = new Game();
            var user = game.Unit("Eri", x, y);
            PlayerLoop.Run(Hypertension().SpawnMine(game.Map, game.Unit("Fio", 4, 4), game[2, 2], false, false, null));
            return (game, user);
        }

        [Fact]
        public void Energize_GrantsActionsOnlyFromAMineArea()
        {
            var action = Action(Deserializer.Load<EnergizeEffect>(("_bonusActionPoints", 2), ("_aoeComputer", Deserializer.Load<AoeComputer>()), ("_applyBonusAction", Deserializer.Load<ApplyBonusAction>())), 1, 1);
            var (game, inside) = MinedMap(2, 3);
            int points = inside.AttackPoints;
            game.Use(action, inside, game[1, 3]);
            Assert.Equal(points + 2, inside.AttackPoints);

            var (other, outside) = MinedMap(0, 0);
            other.Use(action, outside, other[1, 0]);
            Assert.Equal(points, outside.AttackPoints);
        }

        [Fact]
        public void Dynamize_GrantsMovementOnlyFromAMineArea()
        {
            var action = Action(Deserializer.Load<DynamizeEffect>(("_bonusMovementPoints", 3), ("_aoeComputer", Deserializer.Load<AoeComputer>()), ("_applyBonusMovement", Deserializer.Load<ApplyBonusMovement>())), 1, 1);
            var (game, inside) = MinedMap(2, 2);
            int points = inside.MovementPoints;
            game.Use(action, inside, game[1, 2]);
            Assert.Equal(points + 3, inside.MovementPoints);

            var (other, outside) = MinedMap(4, 0);
            other.Use(action, outside, other[3, 0]);
            Assert.Equal(points, outside.MovementPoints);
        }

        [Fact]
        public void OverrideAoE_TheActionsAttacksHitTheOverridingArea()
        {
            var game = new Game();
            var user = game.Unit("Tarma", 0, 0);
            var target = game.Unit("Rebel", 2, 0, enemy: true);
            var beside = game.Unit("Rebel", 2, 1, enemy: true);
            var reference = Deserializer.Load<AoEPatronReference>();
            var kit = new AttackTests.Kit();
            kit.Factory.Set("_overrideAoe", reference);
            var cross = Deserializer.Load<AoEPatron>(("_nodes", new List<Vector2Int> { Vector2Int.zero, Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left }));
            var effect = Deserializer.Load<OverrideAoEEffect>(("_overridenAoe", cross), ("_overrideAoEReference", reference),
                ("_aoeDescriptor", Deserializer.Load<AoEPatronDescriptor>()), ("_description", "Hits [AOE]"));
            var action = SpecialActionTests.Action(new[] { Distance(1, 2) }, new SpecialActionEffect[] { effect, kit.Effect<OrientedAttackEffect>() });

            Assert.Equal("Hits an area of 5 tiles", effect.GetDescription().description);
            var context = game.Use(action, user, game[2, 0]);

            Assert.Equal(new[] { 7, 7 }, new[] { target.HP, beside.HP });
            PlayerLoop.Run(action.CancelPrepare(context));
            Assert.False(reference.HasValue);
        }

        [Fact]
        public void TriggerGuerillaPostProcess_GivesTheUserItsMovementAtOnce()
        {
            var game = new Game();
            var user = game.Unit("Ralf", 0, 0);
            var guerrilla = Deserializer.Load<Ability>(("_displayName", "Guerrilla"));
            var postProcessor = Deserializer.Load<GuerrillaPostProcessor>(("_guerrilla", guerrilla), ("_bonusMovementPoints", 2), ("_applyBonusMovement", Deserializer.Load<ApplyBonusMovement>()));
            var effect = Deserializer.Load<TriggerGuerillaPostProcessEffect>(("_guerillaPostProcessor", postProcessor), ("_guerrilla", guerrilla), ("_formatter", Deserializer.Load<Formatter>()));
            int points = user.MovementPoints;

            Assert.Equal("Trigger <style=\"Ability\">Guerrilla</style>", effect.GetDescription().description);
            game.Use(Action(effect, 1, 1), user, game[1, 0]);

            Assert.Equal(points + 2, user.MovementPoints);
        }

        [Fact]
        public void SpawnNanitesCloud_CoversTheAreaAndMindControlsTheEnemiesInIt()
        {
            var game = new Game();
            var user = game.Unit("Nadia", 0, 0);
            var ally = game.Unit("Fio", 2, 3);
            var enemy = game.Unit("Rebel", 2, 2, enemy: true);
            var outside = game.Unit("Rebel", 4, 4, enemy: true);
            var existing = _table.SpawnNanites(game.Map.SpawnProp(_factory, game[3, 2]), 5);
            var mindControl = Deserializer.Load<Status>(("_displayName", "Mind Control"), ("_defaultDuration", 2));
            var cross = Deserializer.Load<AoEPatron>(("_nodes", new List<Vector2Int> { Vector2Int.zero, Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left }));
            var effect = Deserializer.Load<SpawnNanitesCloudEffect>(("_factory", _factory), ("_propFactory", _table), ("_mindControl", mindControl), ("_aoe", cross), ("_durationInTurns", 1));
            var action = SpecialActionTests.Action(new[] { Distance(1, 4) }, new SpecialActionEffect[] { effect, new AttackTests.Kit().Effect<OrientedAttackEffect>() });

            var context = game.Use(action, user, game[2, 2]);

            Assert.Equal(5, context.aoe.Count);
            Assert.Equal(5, game.Map.CountPropModules<NanitesCloud>());
            Assert.True(game.Map.TryFindPropModule(game[2, 3], out NanitesCloud spawned));
            Assert.True(spawned.Instance.Revealed && spawned.Instance.Looping);
            // The action attacks: every cloud of the area plays its attack, the one already there too.
            Assert.Equal("attack", existing.Instance.CurrentAnimation);
            Assert.True(enemy.HasStatus(mindControl));
            Assert.Equal(user, enemy.GetStatusSource(mindControl));
            Assert.False(ally.HasStatus(mindControl));
            Assert.False(outside.HasStatus(mindControl));

            // The new clouds last a turn; the older one stays.
            game.Flow.NewTurn();
            Assert.Equal(1, game.Map.CountPropModules<NanitesCloud>());
            Assert.True(existing.Active);
        }
    }
}
