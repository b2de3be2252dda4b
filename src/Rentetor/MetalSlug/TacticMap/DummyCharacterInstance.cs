namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A unit that stands in for another (an after-image, a preview): it is a unit of the map like any other.</summary>
    public class DummyCharacterInstance : CharacterInstance
    {
    }
}
