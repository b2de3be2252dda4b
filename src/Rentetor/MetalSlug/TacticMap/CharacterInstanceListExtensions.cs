/*
 * Each method fills a list taken from PoolableList's pool with the units that pass its test, in
 * the source list's order, and returns the pool's lease along with it; the source list stays
 * unchanged.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Picks among units: the player's, the enemies, those of a sheet.</summary>
    public static class CharacterInstanceListExtensions
    {
        public static PoolableList<CharacterInstance> PoolPlayers(this List<CharacterInstance> units, out List<CharacterInstance> players)
        {
            var lease = PoolableList<CharacterInstance>.Pool(out players);
            // A unit with no party is not an enemy, so it lands here even though IsPlayer is false
            // for it.
            foreach (var unit in units)
                if (!unit.IsEnemy()) players.Add(unit);
            return lease;
        }

        public static PoolableList<CharacterInstance> PoolEnemies(this List<CharacterInstance> units, out List<CharacterInstance> enemies)
        {
            var lease = PoolableList<CharacterInstance>.Pool(out enemies);
            foreach (var unit in units)
                if (unit.IsEnemy()) enemies.Add(unit);
            return lease;
        }

        public static PoolableList<CharacterInstance> PoolUnitsWithSheet(this List<CharacterInstance> units, CharacterSheet sheet, out List<CharacterInstance> withSheet)
        {
            var lease = PoolableList<CharacterInstance>.Pool(out withSheet);
            // A null sheet picks the units that have none.
            foreach (var unit in units)
                if (unit.Sheet == sheet) withSheet.Add(unit);
            return lease;
        }
    }
}
