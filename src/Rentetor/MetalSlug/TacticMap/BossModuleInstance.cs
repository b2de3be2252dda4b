using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>The part of a boss's body on one tile: what an attack on that tile hits.</summary>
    public class BossModuleInstance : MonoBehaviour
    {
        private BossInstance _boss;
        private Node _node;

        public BossInstance Boss => _boss;
        public Node Node => _node;

        public void Init(BossInstance boss, Node node)
        {
            _boss = boss;
            _node = node;
        }
    }
}
