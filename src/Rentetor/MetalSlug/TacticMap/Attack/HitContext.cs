using System.Collections.Generic;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>One hit of an attack as it lands: the attack and the units it damaged.</summary>
    public class HitContext
    {
        public readonly List<CharacterInstance> Targets = new List<CharacterInstance>();

        public AttackContext Attack { get; }

        public HitContext(AttackContext attack) => Attack = attack;
    }
}
