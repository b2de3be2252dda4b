namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Unity stores enum fields as integers: new values go at the end.</summary>
    public enum ESpecialActionType
    {
        DEFAULT,
        SPAWN_MINE,
    }
}
