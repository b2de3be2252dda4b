// Stand-in for the studio's toolkit (Rentetor.Tools.Tables.Generic): an asset that maps keys to
// values, as entries set in the inspector.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Tables.Generic
{
    public abstract class AssetTable<TKey, TValue> : RentetorScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public TKey key;
            public TValue value;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        /// <summary>The value of the first entry with that key.</summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = _entries.FindIndex(entry => Equals(entry.key, key));
            value = index >= 0 ? _entries[index].value : default;
            return index >= 0;
        }

        /// <summary>The key of the first entry with that value.</summary>
        public bool TryGetFirstKey(TValue value, out TKey key)
        {
            int index = _entries.FindIndex(entry => Equals(entry.value, value));
            key = index >= 0 ? _entries[index].key : default;
            return index >= 0;
        }
    }
}
