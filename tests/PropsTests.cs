using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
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
    }
}
