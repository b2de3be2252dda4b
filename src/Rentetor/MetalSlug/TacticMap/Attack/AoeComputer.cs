using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// Lays an area pattern on the map: the pattern's cells are offsets from the pivot drawn facing
    /// Up, turned to the direction; each cell gives the map's tile there on the pivot's layer, or the
    /// tile over void when allowed. Cells with no tile are dropped.
    /// </summary>
    [CreateAssetMenu(fileName = "AoeComputer", menuName = "MetalSlug/TacticMap/Attack/AoeComputer")]
    public class AoeComputer : RentetorScriptableObject
    {
        [SerializeField] private bool _useNodesOverVoid;

        public void FillAoe(TacticMapGraph map, Node pivot, EDirection direction, IEnumerable<Vector2Int> cells, List<Node> aoe)
        {
            if (pivot == null) return;
            foreach (var cell in cells)
            {
                var offset = Rotate(cell, direction);
                var node = FindNode(map, pivot.x + offset.x, pivot.y + offset.y, pivot.z);
                if (node != null && !aoe.Contains(node)) aoe.Add(node);
            }
        }

        /// <summary>Lays the attack's patron (the pivot alone without one) around its pivot, facing its direction, then takes what stands there as its targets.</summary>
        public void Apply(AttackContext attack)
        {
            var cells = attack.AoePatron.IsNotNull() ? attack.AoePatron.Cells : new[] { Vector2Int.zero };
            FillAoe(attack.TacticMap, attack.Pivot, attack.Direction, cells, attack.AoeContext.Nodes);
            attack.FillTargetsInAoe();
        }

        /// <summary>Turns an offset drawn facing Up to face the direction (any other direction keeps it).</summary>
        public static Vector2Int Rotate(Vector2Int cell, EDirection direction) => direction switch
        {
            EDirection.Right => new Vector2Int(cell.y, -cell.x),
            EDirection.Down => new Vector2Int(-cell.x, -cell.y),
            EDirection.Left => new Vector2Int(-cell.y, cell.x),
            _ => cell,
        };

        private Node FindNode(TacticMapGraph map, int x, int y, int elevation)
        {
            var node = map.GetNode(x, y, elevation);
            if (node != null || !_useNodesOverVoid) return node;
            foreach (var extended in map.ExtendGraph.Nodes)
            {
                if (extended.x == x && extended.y == y && extended.z == elevation) return extended;
            }
            return null;
        }
    }
}
