using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>
    /// The shape of an attack's area: tile offsets from the pivot, drawn for an attack going Up
    /// (+y) and turned with the attack's direction. An empty patron hits the pivot alone.
    /// </summary>
    [CreateAssetMenu(fileName = "AoEPatron", menuName = "MetalSlug/Weapons/AoEPatron")]
    public class AoEPatron : RentetorScriptableObject
    {
        [SerializeField] private List<Vector2Int> _nodes = new List<Vector2Int>();

        public bool IsEmpty() => _nodes.IsNullOrEmpty();

        public int GetNodesCount() => IsEmpty() ? 1 : _nodes.Count;

        /// <summary>Adds the map's tiles the patron covers around the pivot, turned to the direction.</summary>
        public void FillNodes(TacticMapGraph map, Node pivot, EDirection direction, List<Node> nodes)
        {
            if (pivot == null) return;
            if (IsEmpty())
            {
                nodes.AddNotNullNoDuplicate(pivot);
                return;
            }

            foreach (var offset in _nodes)
            {
                var turned = Turn(offset, direction);
                var node = map.GetNode(pivot.x + turned.x, pivot.y + turned.y, pivot.z);
                if (node == null && turned == Vector2Int.zero) node = pivot;
                nodes.AddNotNullNoDuplicate(node);
            }
        }

        private static Vector2Int Turn(Vector2Int offset, EDirection direction) => direction switch
        {
            EDirection.Right => new Vector2Int(offset.y, -offset.x),
            EDirection.Down => new Vector2Int(-offset.x, -offset.y),
            EDirection.Left => new Vector2Int(-offset.y, offset.x),
            _ => offset,
        };
    }
}
