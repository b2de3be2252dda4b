using System;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.AssetsManager
{
    /// <summary>
    /// One fx to play: which fx instance and animation, where (moving from worldPos to
    /// endLerpPosition over lerpFrames frames), mirrored or not, and its sorting. Pooled: get it
    /// from StaticPooler, dispose it after use.
    /// </summary>
    public class FxConfig : IDisposable, IPoolable
    {
        public string animName;
        public string instanceName;
        public bool flip;
        public string sortingLayer;
        public int sortingOrder;
        public Vector3 worldPos;
        public Vector3 endLerpPosition;
        public int lerpFrames;

        public FxConfig Copy() => (FxConfig)MemberwiseClone();

        public void OnFree()
        {
            animName = instanceName = sortingLayer = null;
            flip = false;
            sortingOrder = lerpFrames = 0;
            worldPos = endLerpPosition = Vector3.zero;
        }

        public void Dispose() => StaticPooler<FxConfig>.Free(this);
    }
}
