using System;
using Rentetor.MetalSlug.AssetsManager;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Fx
{
    /// <summary>Names an fx: the fx instance that plays it and its animation.</summary>
    [Serializable]
    public class FxHandle
    {
        [SerializeField] private string _instanceName;
        [SerializeField] private string _animName;

        public bool IsValid => !string.IsNullOrEmpty(_animName);

        public string GetAnimation() => _animName;

        /// <summary>A pooled config naming the fx; the caller places it and disposes it.</summary>
        public FxConfig Get()
        {
            var config = StaticPooler<FxConfig>.Get();
            config.instanceName = _instanceName;
            config.animName = _animName;
            return config;
        }

        /// <summary>A pooled config of the fx placed at the position, with its sorting.</summary>
        public FxConfig Get(Vector3 position, bool flip = false, int sortingOrder = 0, string sortingLayerName = null)
        {
            var config = Get();
            config.worldPos = config.endLerpPosition = position;
            config.flip = flip;
            config.sortingOrder = sortingOrder;
            config.sortingLayer = sortingLayerName;
            return config;
        }
    }
}
