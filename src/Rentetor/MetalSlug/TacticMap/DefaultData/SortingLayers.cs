namespace Rentetor.MetalSlug.TacticMap.DefaultData
{
    /// <summary>The tactic map's sorting layers.</summary>
    public static class SortingLayers
    {
        public const string Ground = "Ground";
        public const string Units = "Units";
    }
}
