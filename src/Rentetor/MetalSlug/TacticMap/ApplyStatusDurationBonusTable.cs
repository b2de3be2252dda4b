using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Extra turns a status lasts when the unit that gives it has an ability.</summary>
    [CreateAssetMenu(fileName = "ApplyStatusDurationBonusTable", menuName = "MetalSlug/TacticMap/ApplyStatusDurationBonusTable")]
    public class ApplyStatusDurationBonusTable : RentetorScriptableObject
    {
        [Serializable]
        public struct SBonus
        {
            public Ability ability;
            /// <summary>The status the bonus is for; none means every status.</summary>
            public Status status;
            public int turns;
        }

        [SerializeField] private List<SBonus> _bonuses = new List<SBonus>();

        /// <summary>The sum of the bonuses the giver's abilities grant on that status.</summary>
        public int GetBonus(CharacterInstance giver, Status status)
        {
            if (giver.IsNull()) return 0;
            int turns = 0;
            foreach (var bonus in _bonuses)
                if ((bonus.status == null || bonus.status == status) && giver.HasAbility(bonus.ability)) turns += bonus.turns;
            return turns;
        }
    }
}
