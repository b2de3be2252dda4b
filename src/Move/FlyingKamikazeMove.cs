/*
 * Moves a target character by making it vanish at its node and reappear at its path's end node,
 * with no position lerp. PerformMove starts the user's animation and launch sound, waits
 * _framesBeforeLaunch frames, then runs Launch, a wait of _framesBeforeDrop frames, and Drop in
 * that order. Launch plays an effect at the target's node and fades the target out. Drop reassigns
 * the target to the destination node, plays the drop effect and sound, starts the hit or death
 * animation and fades the target back in.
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
    internal class FlyingKamikazeMove : MoveTargetStrategy
    {
        [SerializeField] private string			_anim;
        [SerializeField] private float			_fadeDuration;
        [SerializeField] private int			_framesBeforeLaunch;
        [SerializeField] private SLaunch		_launch;
        [SerializeField] private int			_framesBeforeDrop;
        [SerializeField] private SDrop			_drop;
        
        [Header("Audio")]
        [SerializeField] private AudioPlayer	_audioPlayer;
        [SerializeField] private AudioEvent		_launchSfx;
        [SerializeField] private AudioEvent		_dropSfx;
        
        public override IEnumerator PerformMove(SContext moveContext)
        {
            var context = moveContext.context;
            var target = moveContext.path.Owner;

            // The user animation runs through the launch, the gap and the drop, and is awaited
            // last.
            var anim = UserAnim(context, target).StartCoroutine();
            
            _audioPlayer.Play(_launchSfx, context.user.transform.position);
            
            yield return Tick.WaitForFrames(_framesBeforeLaunch);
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
            yield return Launch(moveContext);
            yield return Tick.WaitForFrames(_framesBeforeDrop);
            yield return Drop(moveContext);
        }

        private IEnumerator Launch(SContext moveContext)
        {
            var fx = Fx(moveContext, _launch.fx).StartCoroutine();
            // The launch effect keeps playing while the target waits framsBeforeDisappear frames
            // and then fades out over _fadeDuration; Launch ends only when the effect is done too.
            yield return Tick.WaitForFrames(_launch.framsBeforeDisappear);
            yield return moveContext.path.Owner.Show(_fadeDuration, false);
            yield return fx;
        }

        private IEnumerator Drop(SContext moveContext)
        {
            var path = moveContext.path;
            var unit = path.Owner;
            // SetNode runs before Fx and the drop sound, which read the owner's CurrentNode and
            // transform position afterwards.
            unit.SetNode(path.Target);

            var fx = Fx(moveContext, _drop.fx).StartCoroutine();
            _audioPlayer.Play(_dropSfx, unit.transform.position);
            yield return Tick.WaitForFrames(_drop.framesBeforeReappear);
            // The target animation starts before the fade-in, so its first frames play while the
            // target becomes visible.
            var anim = TargetAnim(unit, moveContext).StartCoroutine();
            yield return unit.Show(_fadeDuration, true);
            yield return fx;
            // All three were started earlier, so awaiting them in turn ends Drop when the slowest
            // one finishes.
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
            
            // Targets holding the drop's vehicle ability play the animation from its start; others
            // skip animSkipFrames frames into it.
            if(!target.HasAbility(_drop.vehicle)) target.SkipFrames(_drop.animSkipFrames);

            yield return anim;
        }

        /// <summary>
        /// Plays the effect at the owner's node at call time, so the same helper places the launch
        /// effect at the start node and the drop effect after SetNode.
        /// </summary>
        private IEnumerator Fx(SContext moveContext, FxSortHandle fx)
        {
            var target = moveContext.path.Owner;
            return fx.Play(moveContext.path.Graph, target, target.CurrentNode);
        }

        /// <summary>
        /// Drop settings: its effect, frames before the target reappears, frames to skip in its
        /// animation, and the ability that exempts it from the skip.
        /// </summary>
        [System.Serializable]
        private struct SDrop
        {
            public FxSortHandle	fx;
            public int			framesBeforeReappear;
            public int			animSkipFrames;
            public Ability		vehicle;
        }

        /// <summary>
        /// Launch settings: its effect and the frames before the target starts fading out.
        /// </summary>
        [System.Serializable]
        private struct SLaunch
        {
            public FxSortHandle	fx;
            public int			framsBeforeDisappear;
        }
    }
}
