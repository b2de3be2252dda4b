/*
 * Shows a flipbook of addressable sprites on a temporary GameObject placed at the target node,
 * drawn just behind or just in front of the target's renderer. Run creates the object and its
 * SpriteRenderer. PlayTargetFx loads each sprite in turn, shows it for one frame and then releases
 * it. Run destroys the object after the whole sequence has played.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "PlayChiropracticSpecialEffect", menuName = "MetalSlug/SpecialActions/Effects/Fio/PlayChiropracticSpecialEffect")]
    public class PlayChiropracticSpecialEffect : SpecialActionEffect
    {
        [System.Serializable]
        class LayerRef
        {
            /// <summary>
            /// Frames shown in list order, one per frame.
            /// </summary>
            public List<AssetReferenceAtlasedSprite> sprites;
            /// <summary>
            /// True draws this layer in front of the target; false draws it behind.
            /// </summary>
            public bool front;
        }

        [SerializeField] private List<LayerRef> _fxLayersRef;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override IEnumerator Clean(TacticMap.SAContext context)
        {
            return null;
        }

        public override IEnumerator Run(TacticMap.SAContext context)
        {
            var targetNode = context.targetNode;
            // Uses the target character's sorting layer so that the sorting orders below compare
            // against the target.
            var sortingLayerName = context.characterTarget.View.Renderer.sortingLayerName;


            var displayGo = new GameObject("Chiro_Flame");
            var displayRender = displayGo.AddComponent<SpriteRenderer>();
            displayGo.transform.position = targetNode.ElevatedPosition;
            
            yield return this.PlayTargetFx(_fxLayersRef, displayRender, context.characterTarget, sortingLayerName);
            Destroy(displayGo);
        }

        private IEnumerator PlayTargetFx(List<LayerRef> layers, SpriteRenderer renderer, TacticMap.CharacterInstance target, string sortingLayerName)
        {
            renderer.sortingLayerName = sortingLayerName;

            // For example, a target at order 10 gives 9 for back layers and 11 for front layers,
            // one step on each side.
            var back = target.View.Renderer.sortingOrder - 1;
            
            foreach (var layer in layers)
            {
                var layerOrder = layer.front ? back + 2 : back;
                renderer.sortingOrder = layerOrder;
                foreach (var sprite in layer.sprites)
                {
                    AsyncOperationHandle<Sprite> spriteLoadOperation = Addressables.LoadAssetAsync<Sprite>(sprite.RuntimeKey);
                    yield return spriteLoadOperation;

                    renderer.sprite = spriteLoadOperation.Result;

                    // Each sprite stays on screen for one frame before its asset is released.
                    yield return Tick.WaitForFrames(1);

                    Addressables.Release(spriteLoadOperation);
                }
            }
        
            // Clears the last frame so that nothing remains visible before Run destroys the
            // object.
            renderer.SafeSetSprite(null);
        }
    }
}
