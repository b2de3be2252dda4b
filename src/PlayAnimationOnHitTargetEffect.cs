/*
 * Plays an animation on the acting unit each time an attack hit is reported after this effect has
 * run. Run subscribes a handler that captures the context, and Clean waits for the queued
 * animations and then unsubscribes that same delegate. Hits that arrive while an animation is
 * playing are appended to the running coroutine, so the animations play one after another instead
 * of overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "PlayAnimationOnHitTargetEffect", menuName = "MetalSlug/SpecialActions/Effects/PlayAnimationOnHitTargetEffect")]
    public class PlayAnimationOnHitTargetEffect : SpecialActionEffect
    {
        [Header("Parameters")]
        [SerializeField] private string _animation;

        WaitForRentetorCoroutine _routine;
        System.Action<HitContext> _onHitAction;
        
        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }
        
        public override IEnumerator Prepare(SAContext context)
        {
            return null;
        }

        public override IEnumerator Run(SAContext context)
        {
            // Kept in a field because unsubscribing in Clean needs the same delegate instance.
            _onHitAction = h => OnHit(context, h);
            AttackManager.ListenOnHit(_onHitAction, true);
            context.ClearView();
            return null;
        }

        public override IEnumerator Clean(SAContext context)
        {
            yield return _routine;
            _routine = null;
            AttackManager.ListenOnHit(_onHitAction, false);
        }

        void OnHit(SAContext context, HitContext hit)
        {
            var routine = PlayAnim(context.user, hit);

            // The first hit, or a hit after the queue has finished, starts a new coroutine. Later
            // hits extend the one already running.
            if (_routine.IsNullOrStopped())
            {
                _routine = CoroutineHelper.StartCoroutine(routine);
                return;
            }

            _routine.Append(routine);
        }
        
        IEnumerator PlayAnim(CharacterInstance unit, HitContext hit)
        {
            // A hit with no targets still adds a step to the queue but plays nothing.
            if (!hit.Targets.IsNullOrEmpty())
            {
                yield return unit.View.PlayAnimRoutine(_animation, unit.View.CurrentDirection);
            }
        }
    }
}
