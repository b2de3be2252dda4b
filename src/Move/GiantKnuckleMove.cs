/*
 * Knocks a target character to its path's end node with a launch effect and a hit or death
 * animation. PerformMove starts the user's animation and caster sound, waits _framesBeforeMove
 * frames, runs MoveTarget and ends once the user animation finishes. MoveTarget plays the target
 * sound at the destination. With the target's shadow hidden, it then starts the launch effect at
 * the target's current node, raises its sorting order, starts the target animation and lerps the
 * target to the destination.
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
    internal class GiantKnuckleMove : MoveTargetStrategy
    {
        [SerializeField] private string			_anim;
        [SerializeField] private bool			_asyncShadowFade = true;
        [SerializeField] private int			_framesBeforeMove;
        [SerializeField] private FxSortHandle	_targetLaunchFx;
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
            // The target sound is played at the landing point before the target leaves its node.
            _audioPlayer.Play(_targetSfx, destination);

            using (target.HideShadowScope(_asyncShadowFade)) 
            {
                // The effect and the target animation below are not awaited; only the lerp holds
                // the shadow scope open.
                _targetLaunchFx.Play(path.Graph, target, target.CurrentNode).StartCoroutine();
                target.View.IncreaseSortingOrder();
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
            // Frames to duration, e.g. 40 frames at a frame duration of 0.025 give 1.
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
