using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A list of tiles shared through an asset: the effects that fill it and the attack factory that reads it hold the same one.</summary>
    [CreateAssetMenu(fileName = "NodeListValue", menuName = "MetalSlug/TacticMap/Values/NodeListValue")]
    public class NodeListValue : RentetorScriptableObject
    {
        private readonly List<Node> _value = new List<Node>();

        public List<Node> GetValue => _value;

        public void Clear() => _value.Clear();
    }
}
