using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A boss on the tactic map: one entity whose body covers several tiles, on one or more layers.</summary>
    public class BossInstance : MonoBehaviour, IEntity
    {
        [SerializeField] private BossSheet _sheet;

        private readonly List<Node> _nodes = new List<Node>();
        private readonly List<BossModuleInstance> _modules = new List<BossModuleInstance>();

        public BossSheet Sheet => _sheet;
        public IReadOnlyList<Node> Nodes => _nodes;
        public ETargetType EntityType => ETargetType.BOSS;

        public void SetNodes(IEnumerable<Node> nodes)
        {
            _nodes.Clear();
            _nodes.AddRange(nodes);
            _modules.Clear();
            foreach (var node in _nodes)
            {
                var module = gameObject.AddComponent<BossModuleInstance>();
                module.Init(this, node);
                _modules.Add(module);
            }
        }

        /// <summary>The part of the body on that tile, or null.</summary>
        public BossModuleInstance GetModuleOnNode(TacticMapGraph tacticMap, Node node) => _modules.Find(module => module.Node == node);

        public bool IsOnNode(Node node) => node != null && _nodes.Contains(node);
    }
}
