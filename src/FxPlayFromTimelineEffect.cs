/*
 * Plays sprite-animation fx for special actions and works out where to draw them and with which
 * sorting layer and order. FxAnimationEffect.Play fills a pooled FxConfig from a Config and an
 * FxHandle, and FxSortHandle wraps that call with a reusable context and an explicit target node.
 * As an effect, FxAnimationEffect either blocks the flow while the fx plays, or starts it detached
 * and returns the running routine from Clean. Its animation comes either from an FxHandle, picked
 * by the user's facing when oriented, or from addressable sprites that stay loaded until playback
 * ends.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.AssetsManager;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Sort;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.DefaultData;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.SpecialActions
{
    [System.Serializable]
    public class FxSortHandle
    {
        public FxHandle handle;
        public FxAnimationEffect.Config config;

        /// <summary>
        /// Created on the first Play and reused afterwards; each call overwrites its map and user.
        /// </summary>
        private SAContext _context;
        
        public IEnumerator Play(TacticMapGraph graph, CharacterInstance agent, Node target, bool reverse = false)
        {
            _context = _context ?? new SAContext();
            _context.tacticMap = graph;
            _context.SetUser(agent);
            // The target is passed as an override, so placement follows that node instead of the
            // Config's target type, and reverse becomes the fx flip.
            yield return FxAnimationEffect.Play(handle, config, _context, target, reverse);
        }
    }
    
    [CreateAssetMenu(fileName = "FxAnimationEffect", menuName = "MetalSlug/SpecialActions/Effects/FxAnimationEffect")]
    public class FxAnimationEffect : SpecialActionEffect
    {
        [System.Serializable]
        public class Config
        {
            public enum FxTarget { User, Target }
            public enum TargetType { FirstNode, SecondNode, CharacterInstance, Vehicle, TargetsQueue }
            
            public FxTarget playFxOnInstance;
            public TargetType targetType;
            
            /// <summary>
            /// Read only for TargetsQueue, as the index of the queued node to play on.
            /// </summary>
            public int targetQueueIndex;
            
            /// <summary>
            /// Frame delay handed to FxPlayer before the fx starts.
            /// </summary>
            public int playAfterFrames;
            
            /// <summary>
            /// Both offsets are added to the resolved node position, and the fx moves from the
            /// start point to the end point over lerpFrames frames.
            /// </summary>
            public Vector3 startOffset;
            
            public Vector3 endOffset;
            public int lerpFrames;
            public int orderOffset;

            private bool TargetQueueSelected()
                => targetType == TargetType.TargetsQueue;
            
            private bool FxTargetSelected()
                => playFxOnInstance == FxTarget.Target;
        }
        
        /// <summary>
        /// When false, Run starts the fx detached and returns immediately.
        /// </summary>
        [SerializeField] private bool _blocksFlow;
        [SerializeField] private Config _config;
        [SerializeField] private bool _useFxHandle;
        [SerializeField] private FxHandle _fxHandle;
        [SerializeField] private bool _oriented;
        [SerializeField] private FxHandle _fxBackHandle;
        /// <summary>
        /// Sprites that are loaded and played when _useFxHandle is off.
        /// </summary>
        [SerializeField] private List<AssetReferenceAtlasedSprite> _spritesRef;

        /// <summary>
        /// Routine from the last detached run. Clean returns it so that clean-up can wait for the
        /// fx to finish.
        /// </summary>
        private WaitForRentetorCoroutine _routine;
        
        internal static IEnumerator Play(FxHandle handle, Config config, SAContext context)
            => Play(handle, config, context, null);

        public static IEnumerator Play(FxHandle handle, Config config, SAContext context, Node target, bool flip = false)
        {
            // Both pooled configs are returned when the coroutine finishes, after the fx has
            // played.
            using (FxConfig fxConfig = StaticPooler<FxConfig>.Get())
            using (FxConfig fx = handle.Get())
            {
                SetFxConfigByTargetType(context, config, fxConfig, target);
                // Only the animation and instance names come from the handle; placement and
                // sorting come from the Config.
                fxConfig.animName = fx.animName;
                fxConfig.instanceName = fx.instanceName;
                fxConfig.flip = flip;
                yield return FxPlayer.PlayAndLerp(fxConfig, config.playAfterFrames);
            }
        }
        
        public override EffectDescription GetDescription()
            => null;

        public override IEnumerator Run(SAContext context)
        {
            if (!_blocksFlow)
            {
                // Returning null tells the caller there is nothing to wait for now.
                _routine = CoroutineHelper.StartCoroutine(PlayFx(context));
                return null;
            }
            
            return PlayFx(context);
        }

        public override IEnumerator Clean(SAContext context)
        {
            return _routine;
        }

        private IEnumerator PlayFx(SAContext context)
        {
            using (FxConfig fxConfig = StaticPooler<FxConfig>.Get())
            using (PoolableList<AsyncOperationHandle<Sprite>>.Pool(out List<AsyncOperationHandle<Sprite>> asyncOperationHandles))
            using (PoolableList<Sprite>.Pool(out List<Sprite> pSprites))
            {
                // No override target is given, so placement follows the target type set in
                // _config.
                SetFxConfigByTargetType(context, _config, fxConfig, null);

                //Use FxHandle
                if (_useFxHandle)
                {
                    using FxConfig fx = GetHandle(context).Get();
                    fxConfig.animName = fx.animName;
                    fxConfig.instanceName = fx.instanceName;
                    yield return FxPlayer.PlayAndLerp(fxConfig, _config.playAfterFrames);
                    // Stops here so the sprite path below is skipped; the using blocks still
                    // dispose their objects on exit.
                    yield break;
                }
                
                foreach (var spriteRef in _spritesRef)
                {
                    var asyncOperation = Addressables.LoadAssetAsync<Sprite>(spriteRef.RuntimeKey);
                    asyncOperationHandles.Add(asyncOperation);
                    // Sprites load one at a time, and each load is awaited before the next one
                    // starts.
                    yield return asyncOperation;
                    pSprites.Add(asyncOperation.Result);
                }

                yield return FxPlayer.PlayAndLerp(fxConfig, pSprites, _config.playAfterFrames);

                // Handles are released only after playback, so the sprites stay loaded while they
                // are shown.
                foreach (var asyncOperationHandle in asyncOperationHandles)
                    Addressables.Release(asyncOperationHandle);
                asyncOperationHandles.Clear();
            }
        }

        private FxHandle GetHandle(SAContext context)
        {
            // The back handle is used only when orientation matters, the user is not facing the
            // front and the back handle is valid. In every other case the front handle plays.
            if(!_oriented || CharacterInstanceView.IsFront(context.user.CurrentDirection) || !_fxBackHandle.IsValid)
                return _fxHandle;

            return _fxBackHandle;
        }

        private static void SetFxConfigByTargetType(SAContext context, Config config, FxConfig fxConfig, Node overridenTarget)
        {
            Node targetNode = null;
            string layer = null;
            int order = 0;
                        
            // An override target fixes the node, and playFxOnInstance then only decides where the
            // sorting comes from.
            if (overridenTarget is not null)
            {
                targetNode = overridenTarget;
                if (config.playFxOnInstance == Config.FxTarget.User)
                {
                    layer = context.user.View.Renderer.sortingLayerName;
                    order = context.user.View.Renderer.sortingOrder;
                }
                else
                {
                    // A character on the node supplies its own sorting; an empty node falls back
                    // to the map's sorting for that node.
                    if (context.tacticMap.TryFindCharacterOnNode(targetNode, out var character))
                    {
                        layer = character.View.Renderer.sortingLayerName;
                        order = character.View.Renderer.sortingOrder;
                    }
                    else
                    {
                        context.tacticMap.TryGetSorting(targetNode, true, ref layer, ref order);
                    }
                }
            }
            else if (config.playFxOnInstance == Config.FxTarget.User)
            {
                layer = context.user.View.Renderer.sortingLayerName;
                order = context.user.View.Renderer.sortingOrder;
                targetNode = context.user.CurrentNode;
            }
            else if (config.playFxOnInstance == Config.FxTarget.Target)
            {
                GetTargetSorting(context, config, out targetNode, out layer, out order);
            }
            
            // For example, a sorting order of 10 with an orderOffset of 2 gives 12. With no target
            // node resolved, the fx plays at the world's origin.
            order += config.orderOffset;
            var worldPos = targetNode?.ElevatedPosition ?? Vector3.zero;
            
            fxConfig.sortingLayer = layer;
            fxConfig.sortingOrder = order;
            // For a node at (2, 1, 0) with startOffset (0, 1, 0) and endOffset (0, 3, 0), the fx
            // moves from (2, 2, 0) to (2, 4, 0) over lerpFrames frames.
            fxConfig.worldPos = worldPos + config.startOffset;
            fxConfig.endLerpPosition = worldPos + config.endOffset;
            fxConfig.lerpFrames = config.lerpFrames;
        }

        private static void GetTargetSorting(SAContext context, Config config, out Node node, out string layer, out int order)
        {
            node = null;
            layer = null;
            // Defaults for cases that resolve nothing. With no node the fx plays at the origin,
            // and an order of -1 with an orderOffset of 2 becomes 1.
            order = -1;

            switch (config.targetType)
            {
                case Config.TargetType.FirstNode:
                    // The node is kept only when the map reports sorting for it; otherwise node
                    // stays null.
                    if (TacticMapGraphExtensions.TryGetSorting(context.tacticMap, context.targetNode, true, ref layer, ref order))
                    {
                        node = context.targetNode;
                        return;
                    }
                    break;
                case Config.TargetType.SecondNode:
                    if (TacticMapGraphExtensions.TryGetSorting(context.tacticMap, context.secondTarget, true, ref layer, ref order))
                    {
                        node = context.secondTarget;
                        return;
                    }
                    break;
                case Config.TargetType.CharacterInstance:
                    if (context.TryGetCharacterTarget(out var characterInstance))
                    {
                        layer = characterInstance.View.Renderer.sortingLayerName;
                        order = characterInstance.View.Renderer.sortingOrder;
                        node = characterInstance.CurrentNode;
                        return;
                    }
                    break;
                case Config.TargetType.Vehicle:
                    // Sorting and node are read directly from the context's vehicle target.
                    layer = context.vehicleTarget.View.Renderer.sortingLayerName;
                    order = context.vehicleTarget.View.Renderer.sortingOrder;
                    node = context.vehicleTarget.CurrentNode;
                    return;
                case Config.TargetType.TargetsQueue:
                    // Only the node is taken from the queue, so layer and order keep their
                    // defaults.
                    node = context.GetQueuedTarget(config.targetQueueIndex);
                    break;
            }
        }
    }
}
