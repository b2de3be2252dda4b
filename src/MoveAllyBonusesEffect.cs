/*
 * Gives bonuses to player characters among the action's targets and maluses to enemies among them.
 * Each bonus or malus applies only if the user has the matching ability: Helping Hand adds
 * movement, with a chance of narration first; Remotivate adds adrenaline; Haste Tag puts a status
 * on enemies. While the action is being aimed, UpdateEffect previews the Remotivate adrenaline on
 * the player targets. That preview list is kept in PreviewTargets until CleanBeforeUpdate or
 * CleanPrepare undoes it. Run starts all ally bonuses at once and waits for them, then does the
 * same for the enemy maluses.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.MetalSlug.TacticMap.Narration;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "MoveAllyBonusesEffect", menuName = "MetalSlug/SpecialActions/Effects/MoveAllyBonusesEffect")]
    internal class MoveAllyBonusesEffect : SpecialActionEffect
    {
        [Header("Allies Bonuses")]
        [SerializeField, Header("Helping Hand")]
        SHelpingHand _helpingHand;
        [SerializeField, Header("Remotivate")]
        SRemotivate _remotivate;

        [Header("Enemies Maluses")]
        [SerializeField, Header("Haste Tag")]
        SHasteTag _hasteTag;

        [System.Serializable]
        struct SHelpingHand
        {
            public Ability ability;
            public ApplyBonusMovement bonusMovement;
            public CharacterNarrationFactory narration;
            public bool narrationBlocksFlow;
            public CharacterInstanceTextTable texts;
            /// <summary>
            /// Chance passed to Roll100 for playing the narration. A failed roll skips only the
            /// narration, not the movement bonus.
            /// </summary>
            public int narrationProbability;
        }

        [System.Serializable]
        struct SRemotivate
        {
            public Ability ability;
            public int adrenalineBonus;
            public ApplyAdrenaline applyAdrenaline;
        }

        [System.Serializable]
        struct SHasteTag
        {
            public Ability ability;
            public Status status;
            public string feedback;
        }

        /// <summary>
        /// Pooled list of the targets whose adrenaline is currently previewed, or null when there
        /// is no preview. Preview owns it and frees it.
        /// </summary>
        PoolableList<CharacterInstance> PreviewTargets { get; set; }

        public override EffectDescription GetDescription()
        {
            // The description is always empty.
            return new EffectDescription(string.Empty);
        }

        public override void UpdateEffect(SAContext context)
        {
            Preview(context, true);
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
            Preview(context, false);
        }

        public override IEnumerator Run(SAContext context)
        {
            // Allies and enemies are both filtered from the same character targets on the context.
            using (PoolTargets(context, out List<CharacterInstance> targets))
            {
                using (PoolEnemies(context, out List<CharacterInstance> enemies))
                {
                    using (Tools.PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
                    {
                        foreach (CharacterInstance target in targets)
                        {
                            ApplyBonuses(context, target).StartAndAddRoutine(routines);
                        }

                        // Every ally bonus finishes before any enemy malus starts.
                        yield return CoroutineHelper.WaitForRoutines(routines);

                        foreach (CharacterInstance target in enemies)
                        {
                            ApplyMaluses(context, target).StartAndAddRoutine(routines);
                        }

                        yield return CoroutineHelper.WaitForRoutines(routines);
                    }
                }
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            Preview(context, false);
            yield return base.CleanPrepare(context);
        }

        void Preview(SAContext context, bool toggle)
        {
            // Only Remotivate has a preview, so nothing happens for a user without that ability.
            if (context.user.HasAbility(_remotivate.ability))
            {
                if (PreviewTargets != null)
                {
                    // The old preview is undone and its list freed before a new one is built, so
                    // repeated updates do not stack the adrenaline preview.
                    PreviewAdrenaline(false);
                    PreviewTargets.Free();
                    PreviewTargets = null;
                }
                if (toggle)
                {
                    // The pooled list is kept in PreviewTargets instead of being disposed, so the
                    // next Preview call can undo it.
                    PreviewTargets = PoolTargets(context, out _);
                    PreviewAdrenaline(true);
                }
            }
        }

        void PreviewAdrenaline(bool toggle)
        {
            if (PreviewTargets == null)
            {
                return;
            }
            foreach (CharacterInstance target in PreviewTargets.List)
            {
                _remotivate.applyAdrenaline.PreviewAdrenaline(target, _remotivate.adrenalineBonus, toggle);
            }
        }

        /// <summary>
        /// charTargets is released when this method returns. The caller owns the list from
        /// PoolPlayers and must dispose of it.
        /// </summary>
        PoolableList<CharacterInstance> PoolTargets(SAContext context, out List<CharacterInstance> targets)
        {
            using (context.PoolCharacterTargets(out List<CharacterInstance> charTargets))
            {
                return charTargets.PoolPlayers(out targets);
            }
        }

        IEnumerator ApplyBonuses(SAContext context, CharacterInstance target)
        {
            if (context.user.HasAbility(_helpingHand.ability))
            {
                // The narration is played and waited for before the movement bonus. Whether it
                // blocks the flow depends on narrationBlocksFlow.
                yield return HelpingHandNarration(context);
                // Helping Hand always grants 3 bonus movement here, whatever the settings contain.
                yield return _helpingHand.bonusMovement.AddBonusMovementFeedback(target, 3, _helpingHand.ability);
            }

            if (context.user.HasAbility(_remotivate.ability))
            {
                yield return _remotivate.applyAdrenaline.AddAdrenalineFeedback(target, _remotivate.adrenalineBonus, _remotivate.ability);
            }
        }

        private IEnumerator HelpingHandNarration(SAContext context)
        {
            // Rolls against narrationProbability each time a target gets the bonus, so with
            // several allies the narration can play more than once.
            if (!RandomHelper.Roll100(_helpingHand.narrationProbability)) yield break;

            CharacterNarrationContext narrationContext = _helpingHand.narration.GetContext();

            narrationContext.speaker = context.user;
            narrationContext.blockFlow = _helpingHand.narrationBlocksFlow;

            yield return _helpingHand.narration.TriggerText(narrationContext, _helpingHand.texts);
        }

        PoolableList<CharacterInstance> PoolEnemies(SAContext context, out List<CharacterInstance> targets)
        {
            using (context.PoolCharacterTargets(out List<CharacterInstance> charTargets))
            {
                return charTargets.PoolEnemies(out targets);
            }
        }

        IEnumerator ApplyMaluses(SAContext context, CharacterInstance target)
        {
            if (context.user.HasAbility(_hasteTag.ability))
            {
                // Puts the Haste Tag status on the enemy from the user, with the feedback text and
                // ability shown.
                yield return ApplyStatus.Apply(context.user, null, target, _hasteTag.status, 0, _hasteTag.feedback, _hasteTag.ability);
            }
        }
    }
}
