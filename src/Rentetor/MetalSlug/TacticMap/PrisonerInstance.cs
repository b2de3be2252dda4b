using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A prisoner tied up on the map, waiting for a unit to rescue it.</summary>
    public class PrisonerInstance : MonoBehaviour, IEntity
    {
        private Node _currentNode;

        public Node CurrentNode => _currentNode;
        public bool Rescued { get; private set; }
        /// <summary>The unit that rescued it, or null.</summary>
        public CharacterInstance Rescuer { get; private set; }

        public void SetNode(Node node)
        {
            _currentNode = node;
            if (node != null) transform.position = node.ElevatedPosition;
        }

        /// <summary>Freed by the unit: the prisoner leaves its tile.</summary>
        public void Rescue(CharacterInstance rescuer)
        {
            Rescued = true;
            Rescuer = rescuer;
            _currentNode = null;
        }

        public bool IsOnNode(Node node) => _currentNode != null && _currentNode == node;
    }
}
