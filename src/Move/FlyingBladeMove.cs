/*
 * Launches a target character to its path's end node with a direction-dependent launch effect and
 * a hit or death animation. PerformMove starts the user's animation and caster sound, waits
 * _framesBeforeMove frames, runs MoveTarget and finishes once the user animation ends. MoveTarget
 * plays the target sound at the destination, then picks the front or back effect and a flip from
 * the direction between user and target. With the target's shadow hidden, it raises the target's
 * sorting order, starts the target animation and lerps the target to the destination.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions.Move
{
    internal class FlyingBladeMove : MoveTargetStrategy
    {
        [SerializeField] private string			_anim;
        [SerializeField] private bool			_asyncShadowFade = true;
        [SerializeField] private int			_framesBeforeMove;
        [SerializeField] private FxSortHandle	_targetLaunchFxFront;
        [SerializeField] private FxSortHandle	_targetLaunchFxBack;
        [SerializeField] private SMoveTarget	_move;
        [SerializeField] private Ability		_vehicle;
        [SerializeField] private int			_targetSkipFrames = 4;

        [Header("Audio")]
        [SerializeField] private AudioPlayer	_audioPlayer;
        [SerializeField] private AudioEvent		_casterSfx;
        [SerializeField] private AudioEvent		_targetSfx;
        
        public override IEnumerator PerformMove(SContext moveContext)
        {
            var context = moveContext.context;
            var target = moveContext.path.Owner;

            // The user animation runs in parallel with the delay and the flight and is only
            // awaited at the end.
            var anim = UserAnim(context, target).StartCoroutine();
            
            _audioPlayer.Play(_casterSfx, context.user.transform.position);
            yield return Tick.WaitForFrames(_framesBeforeMove);
            yield return MoveTarget(moveContext);
            yield return anim;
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
            // The target sound is played at the landing point, before the flight starts.
            _audioPlayer.Play(_targetSfx, destination);

            // This is the same direction the user animation is played with, so the effect follows
            // how the user faces the target.
            var direction      = moveContext.context.user.CurrentNode.DirectionToNotAligned(target.CurrentNode);
            var front = CharacterInstanceView.IsFront(direction);
            var flip  = CharacterInstanceView.GetFlip(direction);
            // Whether the direction counts as front chooses the effect variant; the flip from the
            // same direction is passed on to Play.
            var fx        = front ? _targetLaunchFxFront : _targetLaunchFxBack;

            using (target.HideShadowScope(_asyncShadowFade)) 
            {
                fx.Play(path.Graph, target, target.CurrentNode, flip).StartCoroutine();
                target.View.IncreaseSortingOrder();
                // Not awaited: the target's hit or death animation can outlast the lerp, and
                // neither MoveTarget nor PerformMove waits for it.
                TargetAnim(target, moveContext).StartCoroutine();
                yield return Move(target, destination, _move);
            }
        }
        
        private IEnumerator TargetAnim(CharacterInstance target, SContext moveContext)
        {
            var die = moveContext.die;
            var canRevive = moveContext.canRevive;
            var direction = target.CurrentDirection;

            const string grenade = "Grenade";
            var anim = (die ? target.PlayDeath(direction, grenade, canRevive) : target.PlayHit(direction, grenade))
                .StartCoroutine();
            
            // Targets holding _vehicle play the animation from its start; others skip
            // _targetSkipFrames frames into it, 4 by default.
            if(!target.HasAbility(_vehicle)) target.SkipFrames(_targetSkipFrames);

            yield return anim;
        }

        private IEnumerator Move(CharacterInstance target, Vector3 destination, SMoveTarget move)
        {
            // Frames to duration, e.g. 24 frames at a frame duration of 1/60 give 0.4.
            float duration = move.durationInFrames * Tick.FrameDuration;
            return  target.transform.LerpPositionVerticalOffset
                (
                    duration
                    , destination
                    , move.verticalOffsetCurve
                    , move.curve
                );
        }
    }
}
