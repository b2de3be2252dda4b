namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Whether a unit that dies may be revived: its death plays accordingly.</summary>
    public enum ECanRevive
    {
        No = 0,
        Yes = 1,
        /// <summary>Never revived, whatever the unit could do.</summary>
        ForceNo = 2,
    }
}
