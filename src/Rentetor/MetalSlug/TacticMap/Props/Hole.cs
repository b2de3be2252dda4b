namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A hole in the floor: nothing stands or is spawned there.</summary>
    public class Hole : PropModule
    {
    }
}
