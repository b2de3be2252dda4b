using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>A part of a special action's panel: it shows one side of the action it is set up with.</summary>
    public abstract class SpecialActionUiElement : MonoBehaviour
    {
        public SpecialActionUiContext Context { get; private set; }

        /// <summary>Shows the action of the context.</summary>
        public void Setup(SpecialActionUiContext context)
        {
            Context = context;
            SetUp(context);
        }

        protected abstract void SetUp(SpecialActionUiContext context);
    }
}
