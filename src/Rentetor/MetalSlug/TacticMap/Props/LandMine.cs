using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A mine on a node: it explodes when a unit walks onto it or when it is detonated.</summary>
    public class LandMine : PropModule
    {
        /// <summary>The tiles the mine covers, as offsets from its own: itself and the four around it.</summary>
        [SerializeField] private List<Vector2Int> _aoe = new List<Vector2Int> { Vector2Int.zero, Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left };

        public override bool BlocksNode => false;

        /// <summary>The tiles of the map the mine's area covers, laid by the computer around the mine.</summary>
        public PoolableList<Node> PoolAoeNodes(TacticMapGraph tacticMap, AoeComputer aoeComputer, out List<Node> nodes)
        {
            var handle = PoolableList<Node>.Pool(out nodes);
            aoeComputer.FillAoe(tacticMap, Origin, EDirection.Up, _aoe, nodes);
            return handle;
        }
    }
}
