namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A prop that blocks its node: nothing walks or is spawned there.</summary>
    public class Obstacle : PropModule
    {
    }
}
