using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Pooled look-ups on a party's units.</summary>
    public static class CharacterPartyExtensions
    {
        /// <summary>The party's living units of that sheet.</summary>
        public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheet(this CharacterParty party, CharacterSheet sheet, out List<CharacterInstance> units)
        {
            var handle = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.Instances)
            {
                if (unit.Alive && unit.Sheet == sheet) units.Add(unit);
            }
            return handle;
        }
    }
}
