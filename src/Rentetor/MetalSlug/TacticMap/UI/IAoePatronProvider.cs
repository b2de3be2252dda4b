using Rentetor.MetalSlug.Weapons;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>An action or effect whose area follows a pattern the views can show.</summary>
    public interface IAoePatronProvider
    {
        AoEPatron GetAoEPatron(SpecialActionUiContext context);
    }
}
