namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>What kind of entity stands on a tile. Unity stores enum fields as integers: new values go at the end.</summary>
    public enum ETargetType
    {
        CHARACTER,
        BOSS,
        VEHICLE,
        PROP,
    }
}
