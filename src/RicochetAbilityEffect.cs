/*
 * Grants the user one of three ricochet abilities, chosen by how the shot turns between two target
 * tiles. UpdateEffect previews the choice from two queued targets, or from one queued target plus
 * the tile under selection, and clears the abilities otherwise. Run makes the final choice from
 * the two queued targets, and CleanPrepare removes all three. The SetAbility overloads form a
 * chain: first the two target tiles are checked, then the two leg directions are derived, then the
 * ability is picked. Every step clears all three abilities before granting one, so this effect
 * leaves the user holding at most one of them.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    class RicochetAbilityEffect : SpecialActionEffect
    {
        [SerializeField] private Ability _ricochetLeft;
        [SerializeField] private Ability _ricochetRight;
        [SerializeField] private Ability _ricochetForward;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override void UpdateEffect(SAContext context)
        {
            base.UpdateEffect(context);
            // Two queued targets give the final choice. One queued target plus the current target
            // tile gives a live preview of the second leg.
            if (context.QueueCount == 2)
            {
                SetAbility(context);
            }
            else if (context.QueueCount == 1 && context.targetNode != null)
            {
                Node firstTarget = context.GetQueuedTarget(0);
                Node secondTarget = context.targetNode;
                SetAbility(context.user, firstTarget, secondTarget);
            }
            else
            {
                ClearAbilities(context.user);
            }
        }

        public override IEnumerator Run(SAContext context)
        {
            SetAbility(context);
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }
        
        public override IEnumerator CleanPrepare(SAContext context)
        {
            ClearAbilities(context.user);
            return base.CleanPrepare(context);
        }

        /// <summary>
        /// Takes back the three abilities SetAbility may have given.
        /// </summary>
        private void ClearAbilities(CharacterInstance user)
        {
            user.AddAbility(_ricochetForward, false);
            user.AddAbility(_ricochetLeft, false);
            user.AddAbility(_ricochetRight, false);
        }

        private void SetAbility(SAContext context)
        {
            Node firstTarget = context.GetQueuedTarget(0);
            Node secondTarget = context.GetQueuedTarget(1);
            
            SetAbility(context.user, firstTarget, secondTarget);
        }
        
        private void SetAbility(CharacterInstance user, Node firstTarget, Node secondTarget)
        {
            // No ability is granted when a tile is missing, when both tiles are the same, or when
            // the second tile is not aligned with the first.
            if (firstTarget == null || secondTarget == null || firstTarget == secondTarget || !firstTarget.IsAligned(secondTarget))
            {
                ClearAbilities(user);
                return;
            }

            // The first leg runs from the user's tile to the first target, and the second leg runs
            // from the first target to the second.
            EDirection firstAttackDirection = user.CurrentNode.DirectionToNotAligned(firstTarget);
            EDirection secondAttackDirection = firstTarget.DirectionToNotAligned(secondTarget);
            
            SetAbility(user, firstAttackDirection, secondAttackDirection);
        }

        private void SetAbility(CharacterInstance user, EDirection firstAttackDirection, EDirection secondAttackDirection)
        {
            ClearAbilities(user);

            // No ability is granted when either leg has no direction or when the second leg
            // doubles straight back along the first.
            if (firstAttackDirection == EDirection.None || secondAttackDirection == EDirection.None ||
                secondAttackDirection == firstAttackDirection.Reverse()) return;
            
            Ability newAbility;
            // The same direction gives forward. The first direction rotated once clockwise gives
            // right.
            if (firstAttackDirection == secondAttackDirection)
            {
                newAbility = _ricochetForward;
            }
            else if (firstAttackDirection.RotateClockwise() == secondAttackDirection)
            {
                newAbility = _ricochetRight;
            }
            else
            {
                // Left covers every remaining pair that is not the same, reversed or one clockwise
                // step.
                newAbility = _ricochetLeft;
            }

            user.AddAbility(newAbility, true);
        }
    }
}
