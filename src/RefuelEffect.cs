/*
 * Boosts after images, the units built from _afterImageSheet, among the action's targets. Each one
 * plays a refuel animation and a sound, and receives bonus modifiers and a list of timed statuses,
 * with feedback. While the action is being targeted, UpdateEffect previews the bonus through a
 * pooled modifier scope and by adding, in preview mode, the statuses the units lack.
 * CleanBeforeUpdate disposes that scope and removes those statuses. Calling UpdateEffect twice
 * without CleanBeforeUpdate would record the preview pairs twice. Run applies the bonuses to all
 * targets in parallel and waits for every one of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "RefuelEffect", menuName = "MetalSlug/SpecialActions/Effects/RefuelEffect")]
    class RefuelEffect : SpecialActionEffect
    {
        [SerializeField] private CharacterSheet _afterImageSheet;
        /// <summary>
        /// Passed to ApplyStatus.Apply together with each bonus status.
        /// </summary>
        [SerializeField] private ApplyStatusDurationBonusTable _bonusTable;
        [SerializeField] private SBonus _bonus;
        [SerializeField] private UnitsTrackedData _unitsData;
        
        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _sfx;
        
        [Header("Parameters")]
        [SerializeField, ContextualizedText] private string _description = "Increase After Images' health and lifetime.";
        /// <summary>
        /// Played on every after image during Run, alongside the bonuses, with no direction and
        /// without cancelling idle.
        /// </summary>
        [SerializeField] private string _afterImageAnim = "refuel";
        
        private TacticMap.AddModifiersScope Scope { get; set; }
        /// <summary>
        /// Pairs of a unit and a status it did not already have, recorded at update time so that
        /// exactly those pairs can be removed later.
        /// </summary>
        private List<SPreview> StatusPreviews { get; set; } = new List<SPreview>(5);
        
        #region Classes

        [Serializable]
        class BonusStatuses
        {
            public TacticMap.Status status;
            /// <summary>
            /// Passed to ApplyStatus.Apply as the duration for this status.
            /// </summary>
            public int duration;
            public string feedback;
        }
        
        [Serializable]
        struct SBonus
        {
            public Modifiers modifiers;
            public string modifiersFeedback;
            
            public List<BonusStatuses> statuses;
        }
        
        #endregion // Classes

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_description);
        }
        
        public override void UpdateEffect(TacticMap.SAContext context)
        {
            // The pooled after-image list is disposed when this block ends, after the scope and
            // previews have been built from it.
            using (PoolTargets(context, out var targets))
            {
                // The scope keeps the previewed modifiers on the targets until CleanBeforeUpdate
                // disposes it.
                Scope = TacticMap.AddModifiersScope.Pool(targets, _bonus.modifiers, true);

                SetPreviews(targets);
                PreviewStatuses(true);
            
                base.UpdateEffect(context);
            }
        }

        public override void CleanBeforeUpdate(TacticMap.SAContext context)
        {
            // Scope is null before the first update, hence the null-conditional call.
            Scope?.Dispose();
            Scope = null;
            
            // Must run before Clear, because removing the preview statuses walks this same list.
            PreviewStatuses(false);
            StatusPreviews.Clear();
            
            base.CleanBeforeUpdate(context);
        }

        public override IEnumerator Run(TacticMap.SAContext context)
        {
            using (PoolTargets(context, out var targets))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var target in targets)
                {
                    // Each after image gets its own coroutine, so animations and feedback play at
                    // the same time.
                    CoroutineHelper.StartAndAddRoutine(AddBonuses(context, target), routines);
                }
                
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        public override IEnumerator Clean(TacticMap.SAContext context)
        {
            return CoroutineHelper.NoWait;
        }

        private PoolableList<CharacterInstance> PoolTargets(TacticMap.SAContext context, out List<CharacterInstance> afterImages)
        {
            // The context's target list goes back to its pool when this block ends. For that
            // reason afterImages is a separate pooled list, and it is returned through p for the
            // caller to dispose.
            using (context.PoolCharacterTargets(out var targets))
            {
                var p = targets.PoolUnitsWithSheet(_afterImageSheet, out afterImages);
                // Before the action is validated, the context's character target also counts when
                // it uses the after-image sheet, and it is never added twice.
                if (!context.validated && context.TryGetCharacterTarget(out var target) && target.Sheet == _afterImageSheet)
                {
                    afterImages.AddNotNullNoDuplicate(target);
                }

                return p;
            }
        }

        private IEnumerator AddBonuses(TacticMap.SAContext context, CharacterInstance afterImage)
        {
            var ability = context.ability;
            _audioPlayer.SafePlay(_sfx, afterImage);
            
            // Started detached so the bonuses apply while the animation plays; it is awaited at
            // the end.
            var anim = CoroutineHelper.StartCoroutine(afterImage.PlayAnim(_afterImageAnim, Pathfinding.EDirection.None, cancelIdle: false));
            
            if (!_bonus.modifiers.IsNullOrEmpty())
            {
                afterImage.AddModifiers(_bonus.modifiers, TacticMap.EChargeType.Duration);
                yield return TacticMap.CharacterFeedback.FeedbackAbility(_bonus.modifiersFeedback, afterImage, ability);
            }
            
            foreach (var status in _bonus.statuses)
            {
                var s = status.status;
                var duration = status.duration;
                var feedback = status.feedback;
                // Statuses are applied one after another, each call waiting for its own feedback.
                yield return TacticMap.ApplyStatus.Apply(context.user, _bonusTable, afterImage, s, duration, feedback, ability);
            }
            
            yield return anim;
        }

        private void SetPreviews(List<CharacterInstance> targets)
        {
            foreach (var target in targets)
            {
                foreach (var status in _bonus.statuses)
                {
                    // Only statuses the unit lacks are previewed, so removing them afterwards
                    // never strips a status the unit really had.
                    if (!target.HasStatus(status.status))
                    {
                        var p = new SPreview()
                        {
                            unit = target,
                            status = status.status
                        };

                        StatusPreviews.Add(p);
                    }
                }
            }
        }

        private void PreviewStatuses(bool toggle)
        {
            // Both scopes are held while toggling, so the preview statuses change under a
            // status-transaction lock and in preview mode.
            using (_unitsData.LockStatusTransactionsScope())
            using (TacticMap.ApplyStatus.PreviewModeScope())
            {
                foreach (var preview in StatusPreviews)
                {
                    // toggle is true when called from UpdateEffect and false when called from
                    // CleanBeforeUpdate.
                    preview.unit.AddStatus(preview.status, toggle);
                }
            }
        }
        
        #region Subclasses

        struct SPreview
        {
            public CharacterInstance unit;
            public TacticMap.Status status;
        }

        #endregion // Subclasses
    }
}
