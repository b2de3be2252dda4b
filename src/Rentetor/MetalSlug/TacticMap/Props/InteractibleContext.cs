namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>Who uses an interactible, on which map.</summary>
    public class InteractibleContext
    {
        public TacticMapGraph tacticMap;
        public CharacterInstance user;
    }
}
