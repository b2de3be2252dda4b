/*
 * Runs a flare attack for the user and, when a character stands on the last queued node, also for
 * that after-image. During preparation the after-image is simulated at the target node, and its
 * range is written into the shared _overrideAoeNodes list, which every clean-up path empties.
 * Pre-processing takes a weapon-deactivation scope for the after-image and plays both animations.
 * Post-processing kills the after-image when too few enemies died, then disposes that scope.
 * Pre-processing therefore has to run before post-processing for the scope to be released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "FlareAttackEffect", menuName = "MetalSlug/SpecialActions/Effects/FlareAttackEffect")]
    class FlareAttackEffect : AttackEffect
    {
        /// <summary>
        /// Kill threshold used by Survive. With 3, an attack that kills 2 enemies or bosses merges
        /// the after-image's attack into its preview and kills the after-image afterwards, while 3
        /// or more kills leave it alive.
        /// </summary>
        [SerializeField] private int _minimumUnitsKilledToSurvive = 3;
        [SerializeField] private string _anim = "Flare";
        [SerializeField] private int _animBlockFrames = 13;
        [SerializeField] private RangeComputer _range;
        /// <summary>
        /// Shared node list that PrepareAttack fills from the after-image's range. It is cleared
        /// before updates, after the attack, and in both Clean and CleanPrepare.
        /// </summary>
        [SerializeField] private NodeListValue _overrideAoeNodes;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _leonaSfx;
        [SerializeField] private AudioEvent _afterImageSfx;

        private CharacterInstance AfterImage { get; set; }
        /// <summary>
        /// Held from CustomPreProcessAttack until CustomPostProcessAttack disposes it and sets it
        /// back to null.
        /// </summary>
        private DeactivateWeaponScope Scope { get; set; }

        protected override void PrepareAttack(SAContext context, Node origin, Node target)
        {
            if (TryGetAfterImage(context, out CharacterInstance clone))
            {
                // The after-image is simulated on the target node while these scopes are open, so
                // the context below starts from that node. The pooled context and list are
                // returned when the block ends.
                using (SimulateUnitNodeScope.Pool(clone, target))
                using (AttackContext ctx = StaticPooler<AttackContext>.Get())
                using (PoolableList<Node>.Pool(out List<Node> nodes))
                {
                    ctx.TryReset(context.tacticMap, clone, clone.CurrentNode, clone.CurrentNode);
                    _range.Apply(ctx);
                    // Copies the computed range nodes into the shared list before the pooled
                    // context is released.
                    _overrideAoeNodes.GetValue.Synchronize(ctx.RangeContext.Nodes);
                }
            }

            base.PrepareAttack(context, origin, target);
        }

        public override void UpdateEffect(SAContext context)
        {
            // Weapon deactivation for the after-image lasts only for the base update.
            using (GetScope(context, out var _))
            {
                base.UpdateEffect(context);
            }
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
            _overrideAoeNodes.Clear();
            base.CleanBeforeUpdate(context);
        }

        protected override void Preview(SAContext context, Node target, AttackContext attack)
        {
            // No preview is shown when nothing is queued or when the target is not among the valid
            // targets.
            if (context.EmptyQueue || !context.validTargets.Contains(target))
                return;

            if (!Survive(attack) && TryGetAfterImage(context, out CharacterInstance afterImage))
            {
                using AttackContext attackContext = afterImage.GetOneShotAttack(context.tacticMap);
                // Adds the after-image's one-shot attack, so the preview includes its contribution
                // whenever the kill count falls short of the threshold.
                attack.Merge(attackContext);
            }
            base.Preview(context, target, attack);
        }

        protected override IEnumerator CustomPreProcessAttack(SAContext context, AttackContext attack)
        {
            CharacterInstance afterImage;
            // The scope is stored in Scope rather than in a using block because it must outlive
            // this coroutine until post-processing disposes it.
            Scope = GetScope(context, out afterImage);
            yield return base.CustomPreProcessAttack(context, attack);
            
            _audioPlayer.SafePlay(_leonaSfx, context.user);
            CoroutineHelper.Start(context.user.PlayAnim(_anim));
            
            if (afterImage.IsNotNull())
            {
                _audioPlayer.SafePlay(_afterImageSfx, afterImage);
                CoroutineHelper.Start(afterImage.PlayAnim(_anim, EDirection.Down, null, true));
            }
            
            // Waits the configured number of frames (13 by default) before calling
            // ShowShadow(false, true) on the after-image.
            yield return Tick.WaitForFrames(_animBlockFrames);
            if (afterImage.IsNotNull())
                afterImage.ShowShadow(false, true);
        }

        protected override IEnumerator CustomPostProcessAttack(SAContext context, AttackContext attack)
        {
            // Survive is evaluated on the finished attack, so the kills counted here decide
            // whether the after-image dies.
            if (!Survive(attack) && TryGetAfterImage(context, out CharacterInstance afterImage))
            {
                afterImage.Kill(true);
                yield return afterImage.Die();
            }
            
            if(Scope is not null)
            {
                Scope.Dispose();
                Scope = null;
            }
            
            _overrideAoeNodes.Clear();
        }

        public override IEnumerator Clean(SAContext context)
        {
            _overrideAoeNodes.Clear();
            yield return base.Clean(context);
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            _overrideAoeNodes.Clear();
            yield return base.CleanPrepare(context);
        }

        private bool TryGetAfterImage(SAContext context, out CharacterInstance afterImage)
        {
            // With nothing queued there is no node to look on, so the after-image is reported as
            // missing.
            if (context.EmptyQueue)
            {
                afterImage = null;
                return false;
            }
            return context.tacticMap
                .TryFindCharacterOnNode(context.LastQueued, out afterImage);
        }

        private DeactivateWeaponScope GetScope(SAContext context, out CharacterInstance afterImage)
        {
            // The lookup result is ignored, so afterImage can be null when it is handed to the
            // scope pool.
            TryGetAfterImage(context, out afterImage);
            return DeactivateWeaponScope.Pool(afterImage);
        }

        private bool Survive(AttackContext attack)
            => attack.CountEnemiesOrBossKilledRecursive() >= _minimumUnitsKilledToSurvive;
    }
}
