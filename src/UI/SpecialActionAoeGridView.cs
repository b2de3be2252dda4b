/*
 * Draws the area-of-effect pattern of the special action held in a UI context. SetUp finds a
 * pattern provider, which is either the action proxy itself or, for a SpecialAction, its first
 * such effect. It then passes that provider's pattern to the view. With no provider, the view is
 * set up with null.
 */
using UnityEngine;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.MetalSlug.Weapons;
using Rentetor.MetalSlug.Weapons.UI;

namespace Rentetor.MetalSlug.SpecialActions.UI
{
    internal class SpecialActionAoeGridView : SpecialActionUiElement
    {
        [SerializeField]
        private AoEPatronView _view = default;

        protected override void SetUp(SpecialActionUiContext context)
        {
            AoEPatron aoePatron = null;
            if (TryGetAoeProvider(context, out var provider))
                aoePatron = provider.GetAoEPatron(context);

            _view.Setup(aoePatron);
        }

        private bool TryGetAoeProvider(SpecialActionUiContext context, out IAoePatronProvider provider)
        {
            if (context is null || context.SA.IsNull())
            {
                provider = null;
                return false;
            }

            SpecialActionProxy sa = context.SA;
            // The proxy itself takes priority over its effects when it can provide a pattern.
            if (sa is IAoePatronProvider p)
            {
                provider = p;
                return true;
            }
            else if (sa is SpecialAction action && action.TryGetFirstEffect(out provider))
            {
                return true;
            }

            provider = null;
            return false;
        }
    }
}
