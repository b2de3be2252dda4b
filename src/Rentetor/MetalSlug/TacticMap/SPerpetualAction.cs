namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>What a follow-up (perpetual action) attack follows: the ally that triggered it.</summary>
    public struct SPerpetualAction
    {
        public CharacterInstance triggered;
    }
}
