using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;
using UnityEngine;

namespace Rentetor.MetalSlug.Abilities
{
    /// <summary>The numbers an ability's texts show, one a characteristic (its damage, its range...).</summary>
    [CreateAssetMenu(fileName = "Stats", menuName = "MetalSlug/Abilities/Stats")]
    public class Stats : RentetorScriptableObject
    {
        [SerializeField] private List<SStat> _stats = new List<SStat>();

        /// <summary>The characteristics these stats give a value for, in order.</summary>
        public IEnumerable<Characteristic> Keys
        {
            get
            {
                foreach (var stat in _stats)
                    yield return stat.characteristic;
            }
        }

        /// <summary>The stat's value for the characteristic, or the characteristic's default.</summary>
        public int Get(Characteristic characteristic)
        {
            foreach (var stat in _stats)
                if (stat.characteristic == characteristic) return stat.value;
            return characteristic != null ? characteristic.DefaultValue : 0;
        }

        [Serializable]
        public struct SStat
        {
            public Characteristic characteristic;
            public int value;
        }
    }
}
