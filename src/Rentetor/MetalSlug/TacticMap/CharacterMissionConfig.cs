using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characters;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>How a unit takes part in a mission: the character it is and the abilities it is given.</summary>
    [Serializable]
    public class CharacterMissionConfig
    {
        public CharacterSheet character;
        public List<Ability> abilities = new List<Ability>();
    }
}
