namespace Rentetor.MetalSlug.Abilities.Descriptions
{
    /// <summary>An ability's type label: the full one, and the short one shown where room is scarce.</summary>
    public struct AbilityType
    {
        public readonly string Full;
        public readonly string Short;

        public AbilityType(string full, string shortType)
        {
            Full = full;
            Short = shortType;
        }
    }
}
