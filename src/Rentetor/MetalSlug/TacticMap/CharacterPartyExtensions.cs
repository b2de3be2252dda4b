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

        /// <summary>The party's living units of any of the sheets.</summary>
        public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheets(this CharacterParty party, List<CharacterSheet> sheets, out List<CharacterInstance> units)
        {
            var handle = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.Instances)
            {
                if (unit.Alive && sheets != null && sheets.Contains(unit.Sheet)) units.Add(unit);
            }
            return handle;
        }

        /// <summary>
        /// Brings a dead unit back: it belongs to the party and stands on the map again, with at
        /// least 1 HP. With revertDeath its death is undone altogether: it is back at full health.
        /// </summary>
        public static void ReviveCharacter(this CharacterParty party, CharacterInstance unit, TacticMapGraph tacticMap, bool revertDeath)
        {
            party.Add(unit);
            tacticMap.AddCharacter(unit, unit.CurrentNode);
            unit.SetHP(revertDeath ? unit.MaxHP : UnityEngine.Mathf.Max(1, unit.HP));
        }
    }
}
