/*
 * Wraps a tooltip string in a readonly struct whose ToString returns it unchanged.
 */
namespace Rentetor.MetalSlug.Abilities.Descriptions
{
    /// <summary>An ability's tooltip text.</summary>
    public struct AbilityDescription
    {
        public readonly string Description;

        public AbilityDescription(string description) => Description = description;

        public override string ToString() => Description;
    }
}
