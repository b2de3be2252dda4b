using System;
using Rentetor.MetalSlug.Characters;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>How a unit takes part in a mission: the character it is.</summary>
    [Serializable]
    public class CharacterMissionConfig
    {
        public CharacterSheet character;
    }
}
