/*
 * Plays a character animation for a special action in two phases: an optional prepare animation,
 * then a run animation. Each phase is either awaited by the caller or started as a detached
 * coroutine kept in Anim. Prepare, Run and Clean all share that one handle. Run stops whatever
 * Anim still holds before starting its own animation, and Clean waits for Anim and then clears it.
 * CleanPrepare returns the user to idle only when the context says the action was not run. The
 * facing is the user's current direction, unless a target node exists and differs from the user's
 * node.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "PlayAnimationEffect", menuName = "MetalSlug/SpecialActions/Effects/PlayAnimationEffect")]
    public class PlayAnimationEffect : SpecialActionEffect
    {
        
        [ Header("Prepare")]
        [SerializeField]  private string _prepareAnim;
        /// <summary>
        /// Passed as the cancelIdle argument only when no prepare loop is set.
        /// </summary>
        [SerializeField] private bool _prepareCancelIdle;
        /// <summary>
        /// When non-empty, the prepare phase plays _prepareAnim and then loops this animation, and
        /// _prepareCancelIdle is not used.
        /// </summary>
        [SerializeField] private string _prepareLoop;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _sfxPrep;
        
       
        [ Header("Run")]
        [SerializeField]  private string _anim;
        [SerializeField]  private bool _cancelIdle;
        /// <summary>
        /// Takes precedence over _cancelIdle. The run animation is started looping and PlayAnim
        /// does not wait for it.
        /// </summary>
        [SerializeField]  private bool _loopRunAnim;
        [SerializeField] private AudioEvent _sfxRun;

        /// <summary>
        /// When false, Prepare returns at once and the prepare animation keeps running in Anim
        /// until Run or CleanPrepare stops it.
        /// </summary>
        [SerializeField] private bool _prepareBlocksFlow = true;
        [Header("Timing")]
        [SerializeField] private bool _blocksFlow = true;
        /// <summary>
        /// Used only when _blocksFlow is false. Run waits this many frames after starting the
        /// detached animation; for example, 6 lets the flow resume 6 frames into the clip.
        /// </summary>
        [SerializeField] private int _blockingFramesCount; 
        [SerializeField] private bool _async = true;

        [ Header("Face Target")]
        [SerializeField] private bool _faceTarget;
        /// <summary>
        /// When true, the facing target is the queued target at _targetIndex instead of
        /// context.targetNode.
        /// </summary>
        [SerializeField] private bool _useTargetsQueue = false;
        [SerializeField] private int _targetIndex;

        [Header("Shadow")] 
        [SerializeField] private bool _setShadow;
        [SerializeField] private int _setShadowAfterFrames;
        [SerializeField] private bool _showShadow;
        
        private WaitForRentetorCoroutine Anim { get; set; }
  
        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override IEnumerator Prepare(SAContext context)
        {
            // With no prepare animation, Prepare does nothing and leaves Anim untouched.
            if (_prepareAnim.IsNullOrEmpty())
            {
                yield break;
            }
            
     

            var d = GetDirection(context);

            // The sound plays at the origin's elevated position, or at the world origin when
            // context.Origin is null.
            _audioPlayer.SafePlay(_sfxPrep, context.Origin?.ElevatedPosition ?? Vector3.zero);
            
            if (_prepareBlocksFlow)
            {
                yield return PrepareAnim(context.user, d);
            }
            else
            {
                Anim = CoroutineHelper.StartCoroutine(PrepareAnim(context.user, d));
            }   
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            // If the action ran, Anim already holds the run animation, so stopping it here would
            // cut that animation short.
            if (!context.hasBeenRun)
            {
                Anim.SafeStopIfRunning();
                context.user.PlayIdle();
            }

            return base.CleanPrepare(context);
        }

        public override IEnumerator Run(SAContext context)
        {
            // Stops a non-blocking prepare animation so that the run animation takes over the
            // character.
            Anim.SafeStopIfRunning();
        
            var d = GetDirection(context);

            _audioPlayer.SafePlay(_sfxRun, context.Origin?.ElevatedPosition ?? Vector3.zero);
            
            if (_blocksFlow)
            {
                yield return PlayAnim(context.user, d);
            }
            else
            {
                Anim = CoroutineHelper.StartCoroutine(PlayAnim(context.user, d));
                yield return Tick.WaitForFrames(_blockingFramesCount);
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            // Waits for a detached animation, if there is one, then drops the handle so that a
            // later use does not stop or await an old coroutine.
            yield return Anim;
            Anim = null;
        }

        private Pathfinding.EDirection GetDirection(SAContext context)
        {
            var d = context.user.CurrentDirection;

            if (!_faceTarget)
            {
                return d;
            }

            var target = GetTarget(context);
            // A target on the user's own node gives no direction, so the current facing is kept.
            if (target == null || target == context.user.CurrentNode)
            {
                return d;
            }

            return context.user.CurrentNode.DirectionToNotAligned(target); 
        }

        private Pathfinding.Node GetTarget(SAContext context)
        {
            if (_useTargetsQueue)
            {
                return context.GetQueuedTarget(_targetIndex);
            }
            return context.targetNode;
        }

        private IEnumerator PrepareAnim(CharacterInstance user, Pathfinding.EDirection direction)
        {
            if (!_prepareLoop.IsNullOrEmpty())
            {
                return user.PlayAnimThenLoop(_prepareAnim, _prepareLoop, direction);
            }

            return user.PlayAnim(_prepareAnim, direction, null, _prepareCancelIdle);
        }

        private IEnumerator PlayAnim(CharacterInstance user, Pathfinding.EDirection direction)
        {
            // The shadow change runs in parallel, and its frame count starts at the same moment as
            // the animation.
            var shadow = CoroutineHelper.StartCoroutine(Shadow(user));
            if (_loopRunAnim)
            {
                // Starting a loop does not wait, so in this branch PlayAnim waits only for the
                // shadow coroutine.
                user.LoopAnim(_anim, direction);
            }
            else if (_cancelIdle)
            {
                yield return user.PlayAnim(_anim, direction, null, true);
            }
            else
            {
                yield return user.PlayAnimThenIdle(_anim, direction);
            }

            // Keeps PlayAnim running until the shadow change is done. For example, with
            // _setShadowAfterFrames at 10 and a 4-frame clip, PlayAnim still lasts about 10
            // frames.
            yield return shadow;
        }

        private IEnumerator Shadow(CharacterInstance user)
        {
            if (!_setShadow)
            {
                yield break;
            }

            yield return Tick.WaitForFrames(_setShadowAfterFrames);
            user.ShowShadow(_showShadow, _async);
        }
    }
}
