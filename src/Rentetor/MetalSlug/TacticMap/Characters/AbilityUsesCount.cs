using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Characters
{
    /// <summary>
    /// How many times each unit has used each ability, and on which turn it last did: the base of
    /// cooldowns, once-a-turn and limited-use rules.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(AbilityUsesCount), menuName = "MetalSlug/TacticMap/" + nameof(AbilityUsesCount))]
    public class AbilityUsesCount : RentetorScriptableObject
    {
        private struct Uses
        {
            public int count;
            public int lastTurn;
        }

        [SerializeField] private TacticMapFlowManager _flow;

        private readonly Dictionary<CharacterInstance, Dictionary<Ability, Uses>> _uses = new Dictionary<CharacterInstance, Dictionary<Ability, Uses>>();

        /// <summary>Counts one use of the ability by the unit, on the current turn.</summary>
        public void IncrementUses(CharacterInstance unit, Ability ability)
        {
            if (!_uses.TryGetValue(unit, out var abilities))
            {
                _uses[unit] = abilities = new Dictionary<Ability, Uses>();
            }

            abilities.TryGetValue(ability, out var uses);
            abilities[ability] = new Uses { count = uses.count + 1, lastTurn = _flow.Turns };
        }

        public int GetAbilityUsedCount(CharacterInstance unit, Ability ability) => TryGetUses(unit, ability, out var uses) ? uses.count : 0;

        public bool UsedThisTurn(CharacterInstance unit, Ability ability) => TryGetUses(unit, ability, out var uses) && uses.lastTurn == _flow.Turns;

        /// <summary>
        /// In cooldown from the turn of its last use until that many turns have passed. Example: used
        /// on turn 3 with a cooldown of 1, it is in cooldown on turns 3 and 4, and free on turn 5.
        /// </summary>
        public bool IsInCooldown(CharacterInstance unit, Ability ability, int cooldown)
            => TryGetUses(unit, ability, out var uses) && _flow.Turns - uses.lastTurn <= cooldown;

        /// <summary>Forgets the units that are not on that map (destroyed, or left from another level).</summary>
        public void CleanCharacterInstances(TacticMapGraph tacticMap)
        {
            var units = new List<CharacterInstance>(_uses.Keys);
            foreach (var unit in units)
            {
                if (unit == null || tacticMap == null || !tacticMap.Entities.Contains(unit))
                {
                    _uses.Remove(unit);
                }
            }
        }

        private bool TryGetUses(CharacterInstance unit, Ability ability, out Uses uses)
        {
            uses = default;
            return _uses.TryGetValue(unit, out var abilities) && abilities.TryGetValue(ability, out uses);
        }
    }
}
