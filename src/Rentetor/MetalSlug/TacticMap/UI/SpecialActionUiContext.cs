namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>What a special action's views show: the action and the unit that owns it.</summary>
    public class SpecialActionUiContext
    {
        public SpecialActionUiContext(SpecialActionProxy sa, CharacterInstance owner)
        {
            SA = sa;
            Owner = owner;
        }

        public SpecialActionProxy SA { get; }
        public CharacterInstance Owner { get; }
    }
}
