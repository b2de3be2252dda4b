/*
 * Refills the action points of one chosen unit and plays an ability feedback on it, either in Run
 * or in Clean depending on _performOnClean. UpdateEffect resolves the target and caches it in
 * _target. Perform resolves the target again only when that cache is empty, then clears it so the
 * next use starts fresh. The target is the user, the unit on a queued target node, or the
 * context's character target with the unit on the target node as a fallback.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "BonusMovementTeamEffect", menuName = "MetalSlug/SpecialActions/Effects/BonusMovementTeamEffect")]
    class RefillActionsEffect : SpecialActionEffect
    {
        /// <summary>
        /// Whichever of Run or Clean does not perform the refill returns null.
        /// </summary>
        [SerializeField] private bool _performOnClean = true;
        
        [SerializeField] private string _feedback;

        [Header("Targets")]
        [SerializeField] private bool _targetSelf;
        [SerializeField] private bool _useTargetsQueue = true;
        [SerializeField] private int _targetIndex;
        
        private CharacterInstance _target;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription("Refill an unit's Movement and Action points");
        }

        public override void UpdateEffect(SAContext context)
        {
            TryGetTarget(context, out _target);
        }

        public override IEnumerator Run(SAContext context)
        {
            return _performOnClean ? null : Perform(context);
        }

        public override IEnumerator Clean(SAContext context)
        {
            return !_performOnClean ? null : Perform(context);
        }

        private IEnumerator Perform(SAContext context)
        {
            // If no unit can be found, nothing is refilled and no feedback plays.
            if (_target.IsNull() && !TryGetTarget(context, out _target))
            {
                yield break;
            }

            _target.RefillActionPoints();
            yield return CharacterFeedback.FeedbackAbility(_feedback, _target, context.ability);

            _target = null;
        }

        private bool TryGetTarget(SAContext context, out CharacterInstance unit)
        {
            if (_targetSelf)
            {
                unit = context.user;
                return true;
            }

            if (_useTargetsQueue)
            {
                var t = context.GetQueuedTarget(_targetIndex);
                return context.tacticMap.TryFindCharacterOnNode(t, out unit);
            }

            // The assigned value is tested as a Unity object, so a missing character target falls
            // through to a lookup on the target node.
            return (unit = context.characterTarget) || context.tacticMap.TryFindCharacterOnNode(context.targetNode, out unit);
        }
    }
}
