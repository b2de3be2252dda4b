namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>An interactible that needs more targets picked before it is activated.</summary>
    public interface IAdditionalTargetsInteractible
    {
        int AdditionalTargetsCount();
    }
}
