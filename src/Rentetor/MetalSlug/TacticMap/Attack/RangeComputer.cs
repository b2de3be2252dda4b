using Rentetor.MetalSlug.Attacks;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// Explores the map in straight lines from an origin, the way shots travel: a line stops at a
    /// missing tile (unless it may go over void), at a tile higher than the origin and after the
    /// first entity it meets (unless it passes over obstacles).
    /// </summary>
    [CreateAssetMenu(fileName = "RangeComputer", menuName = "MetalSlug/TacticMap/Attack/RangeComputer")]
    public class RangeComputer : RentetorScriptableObject
    {
        public struct SExplorationParameters
        {
            public Vector2Int range;
            public bool canUseNodeOverVoid;
            /// <summary>Whether the reach is counted along the path rather than from the origin.</summary>
            public bool cumulativeRange;
            public bool overObstacle;
        }

        [SerializeField] private Characteristic _minRange;
        [SerializeField] private Characteristic _maxRange;
        [SerializeField] private bool _overObstacle;
        [SerializeField] private bool _canUseNodeOverVoid;

        /// <summary>Fills the attack's range: each of the four lines from its origin, within the attacker's range (1 to 1 without characteristics).</summary>
        public void Apply(AttackContext attack)
        {
            var range = new Vector2Int(GetValue(attack.Attacker, _minRange), GetValue(attack.Attacker, _maxRange));
            foreach (var direction in new[] { EDirection.Up, EDirection.Right, EDirection.Down, EDirection.Left })
                ExploreDirection(attack, attack.Origin, attack.RangeContext, direction, range);
        }

        /// <summary>Adds to the nodes the tiles of the line from the source in the direction, from range.x to range.y tiles away; tiles over void it reaches join the attack's extended graph.</summary>
        public void ExploreDirection(AttackContext attack, Node source, NodesContext nodes, EDirection direction, Vector2Int range)
        {
            if (source == null || direction.ToVector() == Vector2Int.zero) return;
            var step = direction.ToVector();
            for (int distance = 1; distance <= range.y; distance++)
            {
                var node = FindNode(attack.TacticMap, source.x + step.x * distance, source.y + step.y * distance, source.z, _canUseNodeOverVoid);
                if (node == null) return;
                if (!_overObstacle && node.Altitude > source.Altitude) return;
                if (distance >= range.x) nodes.Nodes.AddNotNullNoDuplicate(node);
                if (attack.TacticMap.IsExtendedNode(node) && !attack.ExtendGraph.Contains(node)) attack.ExtendGraph.AddNode(node);
                if (!_overObstacle && attack.TacticMap.TryGetEntityOnNode(node, out _)) return;
            }
        }

        private static int GetValue(CharacterInstance unit, Characteristic characteristic)
            => characteristic == null ? 1 : unit.IsNotNull() ? unit.GetCharacteristicValue(characteristic) : characteristic.DefaultValue;

        public bool IsInRange(SAContext context, Node origin, SExplorationParameters parameters, Node target)
        {
            if (origin == null || target == null || !origin.IsAligned(target)) return false;
            var direction = origin.DirectionTo(target);
            if (direction == EDirection.None) return parameters.range.x <= 0;

            var step = direction.ToVector();
            for (int distance = 1; distance <= parameters.range.y; distance++)
            {
                var node = FindNode(context.tacticMap, origin.x + step.x * distance, origin.y + step.y * distance, origin.z, parameters.canUseNodeOverVoid);
                if (node == null) return false;
                if (!parameters.overObstacle && node.Altitude > origin.Altitude) return false;
                if (node == target) return distance >= parameters.range.x;
                if (!parameters.overObstacle && context.tacticMap.TryGetEntityOnNode(node, out _)) return false;
            }

            return false;
        }

        private static Node FindNode(TacticMapGraph graph, int x, int y, int elevation, bool overVoid)
        {
            var node = graph.GetNode(x, y, elevation);
            if (node != null || !overVoid) return node;
            foreach (var extended in graph.ExtendGraph.Nodes)
            {
                if (extended.x == x && extended.y == y) return extended;
            }
            return null;
        }
    }
}
