using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The abilities an invoked assist is given for the abilities of the unit that invokes it.
    /// </summary>
    [CreateAssetMenu(fileName = "InvokedAssistBonusAbilities", menuName = "MetalSlug/TacticMap/InvokedAssistBonusAbilities")]
    public class InvokedAssistBonusAbilities : RentetorScriptableObject
    {
        [Serializable]
        public struct SBonus
        {
            public Ability userAbility;
            public Ability assistAbility;
        }

        [SerializeField] private List<SBonus> _bonuses = new List<SBonus>();

        /// <summary>
        /// A pooled copy of the assist's config, with the bonus abilities of each ability the user
        /// has added to its own.
        /// </summary>
        public PoolableWrapper<CharacterMissionConfig> PoolConfig(CharacterInstance user, CharacterMissionConfig config)
        {
            var wrapper = PoolableWrapper<CharacterMissionConfig>.Pool();
            var copy = wrapper.value ??= new CharacterMissionConfig();
            copy.character = config.character;
            copy.abilities.Clear();
            copy.abilities.AddRange(config.abilities);
            foreach (var bonus in _bonuses)
            {
                if (user.HasAbility(bonus.userAbility)) copy.abilities.Add(bonus.assistAbility);
            }
            return wrapper;
        }
    }
}
