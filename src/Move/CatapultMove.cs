/*
 * Throws a target character along a lerped arc to its path's end node. PerformMove starts the
 * user's animation and launch sound, waits _framesBeforeMove frames, then waits on MoveTarget.
 * MoveTarget hides the target's shadow, raises its sorting order, starts a launch effect and an
 * "enter" animation toward the destination, and lerps the target there. The impact sound plays at
 * the target's final position only after both the flight and the user's animation have finished.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions.Move
{
    internal class CatapultMove : MoveTargetStrategy
    {
        [SerializeField] private string			_anim;
        [SerializeField] private bool			_asyncShadowFade = true;
        [SerializeField] private int			_framesBeforeMove;
        [SerializeField] private FxSortHandle	_targetLaunchFx;
        [SerializeField] private SMoveTarget	_move;
        
        [Header("Audio")]
        [SerializeField] private AudioPlayer	_audioPlayer;
        [SerializeField] private AudioEvent		_launchSfx;
        [SerializeField] private AudioEvent		_impactSfx;

        public override IEnumerator PerformMove(SContext moveContext)
        {
            var context = moveContext.context;
            var path = moveContext.path;
            var target = path.Owner;

            // Started, not awaited, so the user animation runs through the delay and the flight;
            // it is awaited after MoveTarget.
            var anim = UserAnim(context, target).StartCoroutine();
            
            _audioPlayer.Play(_launchSfx, context.user.transform.position);
            yield return Tick.WaitForFrames(_framesBeforeMove);
            yield return MoveTarget(moveContext);
            yield return anim;
            
            _audioPlayer.Play(_impactSfx, target.transform.position);
        }

        private IEnumerator UserAnim(SAContext context, CharacterInstance target)
        {
            var direction = context.user.CurrentNode.DirectionToNotAligned(target.CurrentNode);
            return context.user.PlayAnim(_anim, direction);
        }

        private IEnumerator MoveTarget(SContext moveContext)
        {
            var path = moveContext.path;
            var target = path.Owner;

            var destination = path.Target.ElevatedPosition;

            // The shadow is hidden only while the lerp runs and is restored when the block exits.
            using(target.HideShadowScope(_asyncShadowFade))
            {
                target.View.IncreaseSortingOrder();

                // The effect and the "enter" animation are not awaited; only the lerp decides when
                // the scope closes, so they may still be playing afterwards.
                _targetLaunchFx.Play(path.Graph, target, target.CurrentNode).StartCoroutine();
                target.PlayAnimTowards("enter", path.Target).StartCoroutine();
                yield return Move(target, destination, _move);
            }
        }

        private IEnumerator Move(CharacterInstance target, Vector3 destination, SMoveTarget move)
        {
            // Frames to duration, e.g. 20 frames at a frame duration of 0.05 give 1.
            float duration = move.durationInFrames * Tick.FrameDuration;
            return target.transform.LerpPositionVerticalOffset
            (
                duration
                , destination
                , move.verticalOffsetCurve
                , move.curve
            );
        }
    }
}
