using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Vigilance (overwatch): the area a unit watches in front of it, where it fires at enemies
    /// walking in. Walls (obstacles and tiles higher than the unit's) hide what stands behind them.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(VigilancePathPreProcessor), menuName = "MetalSlug/TacticMap/PathPreProcess/" + nameof(VigilancePathPreProcessor))]
    public class VigilancePathPreProcessor : RentetorScriptableObject
    {
        [SerializeField] private AoeComputer _aoeComputer;
        /// <summary>The watched cells, as offsets from the unit drawn facing Up.</summary>
        [SerializeField] private List<Vector2Int> _area = new List<Vector2Int>
        {
            new Vector2Int(-1, 1), new Vector2Int(0, 1), new Vector2Int(1, 1),
            new Vector2Int(-1, 2), new Vector2Int(0, 2), new Vector2Int(1, 2),
            new Vector2Int(-1, 3), new Vector2Int(0, 3), new Vector2Int(1, 3),
        };

        /// <summary>Adds the nodes the unit watches facing the direction; with ignoreWalls, those hidden by walls too.</summary>
        public void FillNodesInVigilance(TacticMapGraph tacticMap, CharacterInstance unit, EDirection direction, List<Node> nodes, bool ignoreWalls)
        {
            Node origin = unit.CurrentNode;
            using (PoolableList<Node>.Pool(out var area))
            {
                _aoeComputer.FillAoe(tacticMap, origin, direction, _area, area);
                foreach (var node in area)
                {
                    if (node != origin && (ignoreWalls || IsInSight(tacticMap, origin, node)))
                        nodes.AddNotNullNoDuplicate(node);
                }
            }
        }

        /// <summary>No wall on the target nor on the tiles the straight line to it crosses.</summary>
        private static bool IsInSight(TacticMapGraph tacticMap, Node origin, Node target)
        {
            int steps = Mathf.Max(Mathf.Abs(target.x - origin.x), Mathf.Abs(target.y - origin.y));
            for (int i = 1; i <= steps; i++)
            {
                int x = Mathf.RoundToInt(Mathf.Lerp(origin.x, target.x, (float)i / steps));
                int y = Mathf.RoundToInt(Mathf.Lerp(origin.y, target.y, (float)i / steps));
                if (IsWall(tacticMap, origin, tacticMap.GetNode(x, y, origin.z)))
                    return false;
            }
            return true;
        }

        private static bool IsWall(TacticMapGraph tacticMap, Node origin, Node node)
            => node != null && (node.Altitude > origin.Altitude || tacticMap.HasPropModule<Obstacle>(node));
    }
}
