using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// The level's camera. A plain stand-in: it moves at once and draws nothing, but keeps the
    /// position it was last asked to focus.
    /// </summary>
    public class TacticMapCamera : MonoBehaviour
    {
        public Vector3 Focus { get; private set; }

        public IEnumerator FocusNode(Node node)
        {
            if (node != null) Focus = node.ElevatedPosition;
            yield break;
        }

        /// <summary>Focuses the targets' barycentre.</summary>
        public IEnumerator FocusTargets(List<Node> nodes, bool zoom)
        {
            if (nodes.Count > 0) Focus = nodes.Barycentre();
            yield break;
        }
    }
}
