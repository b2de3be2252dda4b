using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>
    /// The shape of an attack's area: tile offsets from the pivot, drawn for an attack going Up
    /// (+y) and turned with the attack's direction.
    /// An empty patron covers the pivot alone.
    /// </summary>
    [CreateAssetMenu(fileName = "AoEPatron", menuName = "MetalSlug/Weapons/AoEPatron")]
    public class AoEPatron : RentetorScriptableObject
    {
        [SerializeField] private List<Vector2Int> _nodes = new List<Vector2Int>();

        public bool IsEmpty() => _nodes.IsNullOrEmpty();

        public int GetNodesCount() => IsEmpty() ? 1 : _nodes.Count;

        /// <summary>The offsets from the pivot, drawn facing Up; the pivot alone when empty.</summary>
        public IEnumerable<Vector2Int> Cells => IsEmpty() ? new[] { Vector2Int.zero } : _nodes;
    }
}
