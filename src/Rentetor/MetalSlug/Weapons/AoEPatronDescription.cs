namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>An area pattern described in words.</summary>
    public readonly struct AoEPatronDescription
    {
        public AoEPatronDescription(string description) => Description = description;

        public string Description { get; }
    }
}
