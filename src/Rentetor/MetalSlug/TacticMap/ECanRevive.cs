namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Whether a unit killed now may be revived.</summary>
    public enum ECanRevive
    {
        No,
        Yes,
        ForceNo,
    }
}
