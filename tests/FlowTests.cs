using System.Collections.Generic;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.SpecialActions.Tutorials;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Rentetor.MetalSlug.Tests
{
    public class FlowTests
    {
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
