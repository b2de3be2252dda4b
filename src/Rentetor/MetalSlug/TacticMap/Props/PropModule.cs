using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>One part of a prop: what the prop is and does.</summary>
    public abstract class PropModule : MonoBehaviour
    {
        private Prop _prop;

        public Prop Prop => _prop;
        public Node Origin => _prop != null ? _prop.Origin : null;
        public bool Active => _prop != null && _prop.Active;
        /// <summary>Whether the prop takes up its node; units walk onto mines, clouds and trampolines.</summary>
        public virtual bool BlocksNode => true;

        internal void SetProp(Prop prop) => _prop = prop;
    }
}
