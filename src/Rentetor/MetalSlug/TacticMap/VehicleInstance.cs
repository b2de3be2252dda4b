namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A vehicle on the tactic map: a unit that others may drive.</summary>
    public class VehicleInstance : CharacterInstance
    {
    }
}
