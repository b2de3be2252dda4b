namespace Rentetor.MetalSlug.Characters
{
    /// <summary>The game's roster of characters, imported statically by the effects that name one.</summary>
    public static class CharacterDB
    {
    }
}
