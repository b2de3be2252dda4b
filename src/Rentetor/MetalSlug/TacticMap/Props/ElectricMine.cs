using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A land mine laid by a unit; its owner is the one its explosion attacks for.</summary>
    public class ElectricMine : LandMine
    {
        /// <summary>The tiles the mine electrifies, as offsets from its own: itself and the four around it.</summary>
        [SerializeField] private List<Vector2Int> _aoe = new List<Vector2Int> { Vector2Int.zero, Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left };

        private CharacterInstance _owner;

        /// <summary>The animation the mine's view was last asked to play (a stand-in: nothing is drawn).</summary>
        public string CurrentAnimation { get; private set; }

        public void SetOwner(CharacterInstance owner) => _owner = owner;

        /// <summary>The unit that laid the mine, while it is still alive on this map.</summary>
        public bool TryGetOwner(TacticMapGraph tacticMap, out CharacterInstance owner)
        {
            owner = _owner != null && _owner.Alive && tacticMap.Entities.Contains(_owner) ? _owner : null;
            return owner != null;
        }

        /// <summary>The tiles of the map the mine's area covers, laid by the computer around the mine.</summary>
        public PoolableList<Node> PoolAoeNodes(TacticMapGraph tacticMap, AoeComputer aoeComputer, out List<Node> nodes)
        {
            var handle = PoolableList<Node>.Pool(out nodes);
            aoeComputer.FillAoe(tacticMap, Origin, EDirection.Up, _aoe, nodes);
            return handle;
        }

        public IEnumerator PlayAnim(string anim)
        {
            CurrentAnimation = anim;
            yield break;
        }
    }
}
