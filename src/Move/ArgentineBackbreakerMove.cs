/*
 * Plays a two-stage throw: a target character is pulled up to a point above the user, then carried
 * to its path's end node. PerformMove starts the user's animation and the sound, then waits on
 * MoveTarget. MoveTarget waits a start delay, freezes the target's view and lerps the target to
 * the raised point. It then resumes the view and starts the target's hit or death animation while
 * a second lerp carries the target to the destination. The target's shadow stays hidden across
 * both lerps, and the move ends only once both animations have finished.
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
    internal class ArgentineBackbreakerMove : MoveTargetStrategy
    {
        [SerializeField] private string			_anim;
        [SerializeField] private bool			_asyncShadowFade = true;
        [SerializeField] private SFirstPart		_targetFirstPart;
        [SerializeField] private SSecondPart	_targetSecondPart;
        
        [Header("Audio")]
        [SerializeField] private AudioPlayer	_audioPlayer;
        [SerializeField] private AudioEvent		_sfx;

        public override IEnumerator PerformMove(SContext moveContext)
        {
            var context = moveContext.context;
            var target = moveContext.path.Owner;

            // The user animation is started rather than awaited so it plays alongside the target's
            // motion; it is awaited only after MoveTarget returns.
            var anim = UserAnim(context, target).StartCoroutine();
            
            _audioPlayer.SafePlay(_sfx, context.user.transform.position);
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
            var context = moveContext.context;
            var path = moveContext.path;
            
            var target = path.Owner;
            
            // startDelay is counted in frames, so the target stays put that long while the user
            // animation gets going.
            yield return Tick.WaitForFrames(_targetFirstPart.startDelay);

            // Freezing holds the target's pose during the first lerp; Resume below lets it animate
            // again before the hit or death animation starts.
            target.View.Freeze();
            
            // The first leg ends at the user's own position shifted vertically, e.g. a
            // verticalOffset of 1.5 puts the lift point 1.5 units above the user.
            var baseDestination = context.user.transform.position.AddY(_targetFirstPart.verticalOffset);

            // Declared outside the using block so the animation started mid-scope can still be
            // awaited after the shadow scope is disposed.
            WaitForRentetorCoroutine anim;
            using(target.HideShadowScope(_asyncShadowFade))
            {
                yield return Move(target, baseDestination, _targetFirstPart.move);
                target.View.Resume();

                anim = TargetAnim(target, moveContext).StartCoroutine();

                var destination = path.Target.ElevatedPosition;
                yield return Move(target, destination, _targetSecondPart.move);
            }
            
            yield return anim;
        }

        private IEnumerator TargetAnim(CharacterInstance target, SContext moveContext)
        {
            var die = moveContext.die;
            var canRevive = moveContext.canRevive;
            var direction = target.CurrentDirection;

            const string grenade = "Grenade";
            var anim = (die ? target.PlayDeath(direction, grenade, canRevive) : target.PlayHit(direction, grenade))
                .StartCoroutine();
            
            // Targets holding the vehicle ability play the animation from its start; any other
            // target skips animSkipFrames frames into it.
            if(!target.HasAbility(_targetSecondPart.vehicle)) target.SkipFrames(_targetSecondPart.animSkipFrames);

            yield return anim;
        }

        private IEnumerator Move(CharacterInstance target, Vector3 destination, SMoveTarget move)
        {
            // Durations are set in frames and converted here, e.g. 30 frames at a frame duration
            // of 1/60 give 0.5.
            float duration = move.durationInFrames * Tick.FrameDuration;
            return  target.transform.LerpPositionVerticalOffset
                (
                    duration
                    , destination
                    , move.verticalOffsetCurve
                    , move.curve
                );
        }

        /// <summary>
        /// First leg: frames before the target moves, height of the lift point above the user, and
        /// the curves and length of the lift.
        /// </summary>
        [System.Serializable]
        private struct SFirstPart
        {
            public int			startDelay;
            public float		verticalOffset;
            public SMoveTarget	move;
        }
        
        /// <summary>
        /// Second leg: frames to skip in the target's animation, the ability that exempts a target
        /// from that skip, and the curves and length of the carry.
        /// </summary>
        [System.Serializable]
        private struct SSecondPart
        {
            public int			animSkipFrames;
            public Ability		vehicle;
            public SMoveTarget	move;
        }
    }
}
