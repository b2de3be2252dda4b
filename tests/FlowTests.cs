using System.Collections.Generic;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.Tutorials;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.SpecialActions;
using UnityEngine;
using Xunit;

namespace Rentetor.MetalSlug.Tests
{
    public class FlowTests
    {
        static void PostProcessors(Game game, params SpecialActionPostProcessor[] postProcessors)
            => game.Flow.Set("_specialActionPostProcessors", new List<SpecialActionPostProcessor>(postProcessors));

        [Fact]
        public void RecordMovesSaPostProcessor_RecordsEachUnitTheActionMoved()
        {
            var game = new Game();
            var user = game.Unit("Nadia", 0, 0);
            var rebel = game.Unit("Rebel", 2, 0, enemy: true);
            var data = ScriptableObject.CreateInstance<UnitsTrackedData>();
            PostProcessors(game, Deserializer.Load<RecordMovesSaPostProcessor>(("_unitsData", data)));
            var swap = Deserializer.Load<CharactersNodesPermutationEffect>(("_firstTargetIsSelf", true),
                ("_dronePrefab", new GameObject("Drone").AddComponent<CharacterInstance>()), ("_pathPostProcess", Deserializer.Load<PathPostProcess>()));

            game.Use(SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 3) }, new SpecialActionEffect[] { swap }), user, game[2, 0]);

            var moves = data.GetMoves(user);
            Assert.Equal(2, moves.Count);
            Assert.Contains((user, game[2, 0]), moves);
            Assert.Contains((rebel, game[0, 0]), moves);
            Assert.Empty(data.GetMoves(rebel));
        }

        [Fact]
        public void HasSpecialEffectTutorialCondition_FollowsTheSelectedActionOnceValidated()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var turn = ScriptableObject.CreateInstance<SetDirectionEffect>();
            var action = SpecialActionTests.Action(new[] { SpecialActionTests.Distance(1, 1) }, new SpecialActionEffect[] { turn });
            var selected = ScriptableObject.CreateInstance<CharacterInstanceReference>();
            var selectedAction = ScriptableObject.CreateInstance<SpecialActionProxyReference>();
            var context = ScriptableObject.CreateInstance<SpecialActionContextReference>();
            var condition = Deserializer.Load<HasSpecialEffectTutorialCondition>(("_selectedCharacter", selected), ("_selectedAction", selectedAction),
                ("_context", context), ("_effects", new List<SpecialActionEffect> { turn }), ("_ignoreIfNoSpecialAction", false));
            selectedAction.SetObject(action);

            Assert.False(condition.IsMet());
            selected.SetObject(user);
            context.SetObject(game.Use(action, user, game[1, 0]));
            Assert.True(condition.IsMet());

            context.Object.validated = false;
            Assert.False(condition.IsMet());
            context.Object.validated = true;
            condition.Set("_effects", new List<SpecialActionEffect> { ScriptableObject.CreateInstance<PopTargetEffect>() });
            Assert.False(condition.IsMet());
        }
    }
}
