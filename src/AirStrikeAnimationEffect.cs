/*
 * Plays an air strike: a plane crosses above the target area, a bomb falls and explosion effects
 * spread over the hit nodes. The effect asset has no visuals of its own and hands the work to the
 * scene view that registered with it; when no view is registered, its Run methods return null. The
 * view has two entry points. One takes a single target node and gets the other hit nodes from the
 * current attack's area. The other takes an explicit node list and calls back for each node it
 * hits. Both focus the camera, darken the screen, start the plane, drop the bomb when the plane
 * reaches the release point, then play the hits.
 */
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(AirStrikeAnimationEffect), menuName = "MetalSlug/SpecialActions/Effects/" + nameof(AirStrikeAnimationEffect))]
    public class AirStrikeAnimationEffect : SpecialActionEffect
    {
        /// <summary>
        /// Set by the view's Awake and cleared by its OnDestroy.
        /// </summary>
        AirStrikeAnimationView _view;
        internal void Register(AirStrikeAnimationView view, bool toggle)
        {
            if (toggle)
            {
                _view = view;
                return;
            }

            // The field is cleared only while it still holds this view, so destroying an older
            // view does not unregister a newer one.
            if (_view == view)
                _view = null;
        }

        //METHODS

        #region INTERFACE

        public override EffectDescription GetDescription() => new(string.Empty);
        public override IEnumerator Run(SAContext context) => _view.IsNotNull() ? _view.Run(context) : null;
        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        /// <summary>
        /// The node-list variant yields its hits, so a caller waits until every bomb hit has
        /// started.
        /// </summary>
        public IEnumerator Run(List<Node> targetNodes, Action<Node> onNodeHit = null) => _view.IsNotNull() ? _view.Run(targetNodes, onNodeHit) : null;
        #endregion INTERFACE
    }

    class AirStrikeAnimationView : MonoBehaviour
    {
        //SERIALIZABLE/PUBLIC FIELDS
        [SerializeField] AirStrikeAnimationEffect _animationEffect;
        [SerializeField] AttackFactory _attackFactory;
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] Transform _animRoot;
        [SerializeField] CharacterAnimPlayer _plane;
        [SerializeField] FxHandle _planeAnim;
        [SerializeField] CharacterAnimPlayer _trailFx;
        [SerializeField] FxHandle _trailAnim;
        /// <summary>
        /// Height added above the drop target to set the plane's flight line and the bomb's
        /// starting point.
        /// </summary>
        [SerializeField] float _verticalOffset = 0;
        /// <summary>
        /// The plane flies from dropZone plus this offset to dropZone minus it, so the drop zone is
        /// the midpoint of its path.
        /// </summary>
        [SerializeField] Vector3 _spawnOffset = Vector3.zero;
        [SerializeField] float _duration = 5;
        [SerializeField] Transform _bombRoot;
        [SerializeField] float _bombDuration = 1;
        [SerializeField] Values.CurveValueRef _bombRotationCurve;
        [SerializeField] Values.CurveValueRef _bombHorizontalOffsetCurve;
        [SerializeField] string _fxLayer;
        [SerializeField] int _fxSortingOrder = 10;
        [SerializeField] List<FxHandle> _bombMainHits;
        [SerializeField] List<Fxs> _randomizedBombSmallHits;
        /// <summary>
        /// Used as the range for the random number of seconds waited between successive small hits.
        /// </summary>
        [SerializeField] Vector2 _randomDelayBetweenBombHits = Vector2.right;
        [SerializeField] SpriteRenderer _blackScreen;
        [SerializeField] float _blackScreenAlpha = 0.5f;
        [SerializeField] float _blackScreenFadeDuration = 0.5f;
        //METHODS

        #region UNITY
        void Awake() => Register(true);


        void OnDestroy() => Register(false);

        void Register(bool toggle) => _animationEffect.Register(this, toggle);
        #endregion UNITY

        public IEnumerator Run(List<Node> targetNodes, Action<Node> onNodeHit = null)
        {
            yield return _flow.Camera.FocusTargets(targetNodes, true);

            // The bomb drops on the centre of all target nodes rather than on one of them.
            var dropTarget = targetNodes.Barycentre();
            var dropZone = dropTarget + (_verticalOffset * Vector3.up);
            var origin = dropZone + (_spawnOffset);
            var target = dropZone - _spawnOffset;
            _animRoot.transform.position = origin;
            _animRoot.SafeSetGameobjectActive(true);

            var planeAnim = _planeAnim.GetAnimation();
            _plane.InitTick();
            _plane.Loop(planeAnim, false);

            var trailAnim = _trailAnim.GetAnimation();
            _trailFx.InitTick();
            _trailFx.Loop(trailAnim, false);

            yield return FadeBlackScreen(true);
            CoroutineHelper.StartCoroutine(PlaneMotion(origin, target));

            // The release point is the drop zone shifted along x by the horizontal curve at time
            // 0. Its distance from the origin, divided by the path length, gives the share of the
            // flight to wait. With a spawn offset of (10,0,0) and a curve start of 2, this is 8 /
            // 20 = 0.4, or 2 seconds of a 5-second flight.
            var bombHOrizontalOffset = (dropZone + (_bombHorizontalOffsetCurve.GetValue.Evaluate(0) * Vector3.right));
            var originProgression = Vector3.Distance(origin, bombHOrizontalOffset) / Vector3.Distance(origin, target);
            yield return new RentetorWaitForSeconds(_duration * originProgression);

            // The screen fades back in while the bomb falls, not before.
            CoroutineHelper.StartCoroutine(FadeBlackScreen(false));
            yield return BombMotion(dropZone, dropTarget);
            // This variant waits until every small hit has been triggered.
            yield return BombFxs(targetNodes, onNodeHit);
        }


        internal IEnumerator Run(SAContext context)
        {
            yield return _flow.Camera.FocusNode(context.targetNode);

            var dropTarget = context.targetNode.ElevatedPosition;
            var dropZone = dropTarget + (_verticalOffset * Vector3.up);
            var origin = dropZone + (_spawnOffset);
            var target = dropZone - _spawnOffset;
            _animRoot.transform.position = origin;
            _animRoot.SafeSetGameobjectActive(true);

            var planeAnim = _planeAnim.GetAnimation();
            _plane.InitTick();
            _plane.Loop(planeAnim, false);

            var trailAnim = _trailAnim.GetAnimation();
            _trailFx.InitTick();
            _trailFx.Loop(trailAnim, false);

            yield return FadeBlackScreen(true);
            CoroutineHelper.StartCoroutine(PlaneMotion(origin, target));

            var bombHOrizontalOffset = (dropZone + (_bombHorizontalOffsetCurve.GetValue.Evaluate(0) * Vector3.right));
            var originProgression = Vector3.Distance(origin, bombHOrizontalOffset) / Vector3.Distance(origin, target);
            yield return new RentetorWaitForSeconds(_duration * originProgression);

            CoroutineHelper.StartCoroutine(FadeBlackScreen(false));
            yield return BombMotion(dropZone, dropTarget);
            // The hits run detached here, so this Run ends as soon as the bomb lands.
            CoroutineHelper.StartCoroutine(BombFxs(context));
        }

        /// <summary>
        /// Moves the plane and its trail in a straight line over _duration, then stops their
        /// animations, blanks their sprites and hides the root. On the last frame progress can pass
        /// 1, and Vector3.Lerp clamps it to the target.
        /// </summary>
        IEnumerator PlaneMotion(Vector3 origin, Vector3 target)
        {
            float timer = 0;

            while (timer < _duration)
            {
                timer += Time.deltaTime;
                float progress = timer / _duration;

                _animRoot.transform.position = Vector3.Lerp(origin, target, progress);

                yield return null;
            }
            _plane.ClearCurrent();
            _plane.Renderer.sprite = null;
            _plane.StopTick();
            _trailFx.ClearCurrent();
            _trailFx.Renderer.sprite = null;
            _trailFx.StopTick();
            _animRoot.SafeSetGameobjectActive(false);
        }

        IEnumerator BombMotion(Vector3 origin, Vector3 target)
        {
            _bombRoot.transform.position = origin;
            _bombRoot.SafeSetGameobjectActive(true);

            float timer = 0;

            while (timer < _bombDuration)
            {
                timer += Time.deltaTime;
                float progress = timer / _bombDuration;

                // The sideways offset from the curve is added to the straight fall, and the bomb
                // is turned around z by the rotation curve, both read at the same progress.
                var hOffset = _bombHorizontalOffsetCurve.GetValue.Evaluate(progress) * Vector3.right;

                _bombRoot.transform.position = Vector3.Lerp(origin, target, progress) + hOffset;

                var angle = _bombRotationCurve.GetValue.Evaluate(progress);
                _bombRoot.transform.eulerAngles = new Vector3(0, 0, angle);

                yield return null;
            }

            _bombRoot.SafeSetGameobjectActive(false);
        }

        IEnumerator BombFxs(List<Node> nodes, Action<Node> onNodeHit = null)
        {
            // The main hits land on the node the tactic map gives as the centre of the list; that
            // node is then removed from the pooled list so it gets no small hit as well.
            var target = _flow.TacticMap.Barycentre(nodes);

            foreach (var main in _bombMainHits)
            {
                var fx = main.Get(target.ElevatedPosition, false, _fxSortingOrder, _fxLayer);
                CoroutineHelper.StartCoroutine(FxPlayer.Play(fx));
            }
            onNodeHit?.Invoke(target);

            using (nodes.Pool(out var nodesToHit))
            {
                nodesToHit.Remove(target);

                // Nodes are drawn at random without replacement, each after a random delay, and
                // each gets one randomly chosen group of small effects.
                while (nodesToHit.Count > 0)
                {
                    var delay = _randomDelayBetweenBombHits.RandomRange();
                    yield return new RentetorWaitForSeconds(delay);

                    var random = nodesToHit.Random();
                    nodesToHit.Remove(random);
                    var fxs = _randomizedBombSmallHits.Random()?.fxs;
                    
                    // The callback fires before that node's effects start.
                    onNodeHit?.Invoke(random);
                    foreach (var fx in fxs)
                    {
                        var actual = fx.Get(random.ElevatedPosition, false, _fxSortingOrder, _fxLayer);
                        CoroutineHelper.StartCoroutine(FxPlayer.Play(actual));
                    }
                }
            }
        }

        IEnumerator BombFxs(SAContext context)
        {
            var target = context.targetNode;

            foreach (var main in _bombMainHits)
            {
                var fx = main.Get(target.ElevatedPosition, false, _fxSortingOrder, _fxLayer);
                CoroutineHelper.StartCoroutine(FxPlayer.Play(fx));
            }

            // The remaining nodes come from the area of the attack the factory currently holds,
            // and they are worked down through a pooled list by removal.
            using (var nodes = PoolableList<Node>.Pool(_attackFactory.CurrentAttack.AoeContext.Nodes))
            {
                nodes.List.Remove(target);

                while (nodes.List.Count > 0)
                {
                    var delay = _randomDelayBetweenBombHits.RandomRange();
                    yield return new RentetorWaitForSeconds(delay);

                    var random = nodes.List.Random();
                    nodes.List.Remove(random);
                    var fxs = _randomizedBombSmallHits.Random()?.fxs;

                    foreach (var fx in fxs)
                    {
                        var actual = fx.Get(random.ElevatedPosition, false, _fxSortingOrder, _fxLayer);
                        CoroutineHelper.StartCoroutine(FxPlayer.Play(actual));
                    }
                }
            }
        }

        IEnumerator FadeBlackScreen(bool toggle)
        {
            // Fading in goes to _blackScreenAlpha and fading out goes to 0; the sprite is shown
            // first so the fade is visible, and it is hidden only after fading out.
            var alpha = toggle ? _blackScreenAlpha : 0;
            _blackScreen.SafeSetGameobjectActive(true);

            yield return _blackScreen.LerpAlpha(alpha, _blackScreenFadeDuration);
            if (!toggle)
                _blackScreen.SafeSetGameobjectActive(false);
        }

        IEnumerable<string> GetLayers()
        {
            for (int i = 0; i < SortingLayer.layers.Length; i++)
            {
                yield return SortingLayer.layers[i].name;
            }
        }

        [Serializable] class Fxs
        {
            public List<FxHandle> fxs;
        }
    }
}
