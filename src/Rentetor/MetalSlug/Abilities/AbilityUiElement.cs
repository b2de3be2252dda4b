using UnityEngine;

namespace Rentetor.MetalSlug.Abilities
{
    /// <summary>What an ability's views show: the ability and the one it upgrades (its requirement).</summary>
    public class AbilityContext
    {
        public Ability ability;
        public Ability requirement;

        public AbilityContext(Ability ability, Ability requirement = null)
        {
            this.ability = ability;
            this.requirement = requirement;
        }
    }

    /// <summary>A part of an ability's panel: it shows one side of the ability it is set up with.</summary>
    public abstract class AbilityUiElement : MonoBehaviour
    {
        public void Setup(AbilityContext context) => SetUp(context);

        protected abstract void SetUp(AbilityContext ctx);
    }
}
