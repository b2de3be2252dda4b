using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A prop standing on one node of the tactic map (a mine, a cloud, a trampoline, an
    /// interactible...). What it does comes from its modules.
    /// </summary>
    public class Prop : MonoBehaviour, IEntity
    {
        private readonly List<PropModule> _modules = new List<PropModule>();
        private TacticMapGraph _tacticMap;
        private Node _origin;
        private bool _active;

        public Node Origin => _origin;
        public TacticMapGraph TacticMap => _tacticMap;
        public bool Active => _active;
        public IReadOnlyList<PropModule> Modules => _modules;

        public void Init(TacticMapGraph tacticMap, Node origin)
        {
            _tacticMap = tacticMap;
            _origin = origin;
            _active = true;
            if (origin != null) transform.position = origin.ElevatedPosition;
        }

        public T AddModule<T>() where T : PropModule, new()
        {
            var module = gameObject.AddComponent<T>();
            module.SetProp(this);
            _modules.Add(module);
            return module;
        }

        /// <summary>The first module of the type (a class or an interface the module implements).</summary>
        public bool TryGetModule<T>(out T module) where T : class
        {
            foreach (var candidate in _modules)
            {
                if (candidate is T found)
                {
                    module = found;
                    return true;
                }
            }

            module = null;
            return false;
        }

        /// <summary>Takes the prop off the map: it no longer stands on its node.</summary>
        public void Deactivate()
        {
            _active = false;
            gameObject.SetActive(false);
        }

        public bool IsOnNode(Node node) => _active && _origin != null && _origin == node;

        /// <summary>Takes up its node when one of its modules does.</summary>
        public bool BlocksNode
        {
            get
            {
                foreach (var module in _modules)
                    if (module.BlocksNode) return true;
                return false;
            }
        }

        public override string ToString() => $"{name} {_origin}";
    }
}
