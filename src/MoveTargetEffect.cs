/*
 * Pushes the character on one queued node to another node along a two-node straight path, with no
 * attack. The preview simulates the unit on the destination, and CleanBeforeUpdate, CleanPrepare
 * and Run restore it. Run animates the move, records it and then sets the node. Depending on
 * _postProcessOnClean, the path is post-processed and freed either at the end of Run or in Clean,
 * and _path holds it in between.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions.Move;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "MoveTargetEffect", menuName = "MetalSlug/SpecialActions/Effects/MoveTargetEffect")]
    internal class MoveTargetEffect : SpecialActionEffect, IPathEffect
    {
        [Header("Lerp")]
        [SerializeField] private Move.MoveTargetStrategy _moveStrategy = null;
        [SerializeField] private Values.CurveValueRef _moveCurve = null;
        /// <summary>
        /// Seconds for the default position lerp; unused when _moveStrategy is set.
        /// </summary>
        [SerializeField] private float _moveDuration= 0.3f;

        [Header("Targets")]
        [SerializeField] private int _unitTargetIndex = 0;
        [SerializeField] private int _targetNodeIndex = 1;
        [SerializeField] private bool _alwaysUseTargetQueue = false;

        [Header("Post Process")]
        [SerializeField] private bool _postProcessOnClean = true;

        [SerializeField] private PathPostProcess _pathPostProcess = null;

        private PathContext _path = null;
        /// <summary>
        /// The previewed unit and its real node, so ResetNode can undo the simulation.
        /// </summary>
        private CharacterInstance _previewUnit = null;
        private Pathfinding.Node _unitPreviousNode = null;

        public override EffectDescription GetDescription() => new EffectDescription(string.Empty);


        public override void CleanBeforeUpdate(SAContext context)
        {
            ResetNode();
        }
        public override void UpdateEffect(SAContext context)
        {
            // The preview path is disposed on exit; only the simulated node remains until
            // ResetNode runs.
            using(PathContext path = GetPath(context, out bool success)) 
            if(success)
            {
                context.PreviewPath(path);
                _previewUnit = path.Owner;
                _unitPreviousNode = path.Owner.CurrentNode;
                _previewUnit.SimulateNode(path.Target);
            }
        }
        public override IEnumerator Run(SAContext context)
        {
            ResetNode();

            _path = GetPath(context, out bool success);
            if(!success)
            {
                Debug.LogError(name + " couldn't find a path!", this);
                StaticPooler.Free<PathContext>(_path);
                _path = null;
                yield break;
            }

            // The move plays before AddMove and SetNode, so the unit's node changes only after the
            // animation finishes.
            yield return PerformMove(context);
            context.AddMove(_path);
            _path.Owner.SetNode(_path.Target);

            if(!_postProcessOnClean)
            {
                yield return _pathPostProcess.PostProcess(_path);
                // Freed and cleared here so that Clean finds null and skips a second post-process.
                StaticPooler.Free<PathContext>(_path);
                _path = null;
            }
        }
        public override IEnumerator Clean(SAContext context)
        {
            // Runs only when Run succeeded and left the path for cleanup.
            if(_path != null && _postProcessOnClean)
            {
                yield return _pathPostProcess.PostProcess(_path);
                StaticPooler.Free<PathContext>(_path);
                _path = null;
            }
        }
        public override IEnumerator CleanPrepare(SAContext context)
        {
            ResetNode();
            return base.CleanPrepare(context);
        }

        private void ResetNode()
        {
            if(_previewUnit.IsNotNull() && _unitPreviousNode != null)
            {
                _previewUnit.SimulateNode(_unitPreviousNode);
            }

            _previewUnit = null;
            _unitPreviousNode = null;
        }
        /// <summary>
        /// Takes a pooled PathContext and returns it even on failure, so the caller must free or
        /// dispose it. On success it holds origin and target joined by one line from index 0 to 1.
        /// </summary>
        private PathContext GetPath(SAContext context, out bool success)
        {
            PathContext path = StaticPooler<PathContext>.Get();
            path.SetGraph(context.tacticMap);
            path.SetIgnoreAnimations();

            if(TryGetTargets(context, out var origin, out var target, out var unitTarget))
            {
                path.SetOwner(unitTarget);
                path.path.Nodes.Add(origin);
                path.path.Nodes.Add(target);

                EDirection lineDirection = origin.DirectionToNotAligned(target);

                path.AddLine(0, 1, lineDirection);

                success = true;
            }
            else
            {
                success = false;
            }
            return path;
        }

        /// <summary>
        /// Validated actions, or any action when _alwaysUseTargetQueue is set, take both nodes from
        /// the queue; otherwise, with a non-empty queue, the hovered targetNode is the destination.
        /// It succeeds when both nodes exist and differ and a character stands on origin. The
        /// destination is not checked against validTargets.
        /// </summary>
        private bool TryGetTargets(SAContext context, out Pathfinding.Node origin, out Pathfinding.Node target, out CharacterInstance unitTarget)
        {
            if(_alwaysUseTargetQueue || context.validated)
            {
                origin = GetOrigin(context);
                target = context.GetQueuedTarget(_targetNodeIndex);
            }
            else if(context.EmptyQueue)
            {
                origin = null;
                target = null;
            }
            else
            {
                origin = GetOrigin(context);
                target = context.targetNode; 
            }

            if(origin != null && target != null && origin != target&& context.tacticMap.TryFindCharacterOnNode(origin, out unitTarget))
            {
                return true;
            }
            unitTarget = null;
            return false;
        }

        /// <summary>
        /// Virtual, so subclasses may return another origin node; TryGetTargets uses it in both
        /// queue branches.
        /// </summary>
        protected virtual Pathfinding.Node GetOrigin(SAContext context)
        {
            return context.GetQueuedTarget(_unitTargetIndex);
        }

        /// <summary>
        /// The strategy receives the path but no death or revive data; those fields stay at their
        /// defaults.
        /// </summary>
        protected IEnumerator PerformMove(SAContext context)
        {
            return _moveStrategy != null ?
                _moveStrategy.PerformMove(new Move.MoveTargetStrategy.SContext { context = context, path = _path }) 
            :
                DefaultMove(context);
        }

        /// <summary>
        /// Plays the owner's Grenade hit animation toward the path's final direction while lerping
        /// its transform to the target's elevated position, then also waits for the animation to
        /// finish.
        /// </summary>
        private IEnumerator DefaultMove(SAContext context)
        {
            Transform owner = _path.Owner.transform;
            Vector3 target = _path.Target.ElevatedPosition;

            WaitForRentetorCoroutine anim = _path.Owner.PlayHit(_path.GetFinalDirection(), "Grenade").StartCoroutine();
            yield return owner.LerpPosition(_moveDuration, target, _moveCurve);
            yield return anim;
        }

        /// <summary>
        /// Reports the character on the destination node; target is assigned even when
        /// TryGetTargets fails.
        /// </summary>
        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            TryGetTargets(context, out _, out Pathfinding.Node target, out var _);
            if(target != null && context.tacticMap.TryFindCharacterOnNode(target, out CharacterInstance unit))
                targets.AddNotNullNoDuplicate(unit);
        }
    }

}
