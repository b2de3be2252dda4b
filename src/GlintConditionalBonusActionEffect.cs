/*
 * Grants bonus action points to the acting unit, but only when the character standing on a chosen
 * target node belongs to a configured party. Run resolves that character through GetTarget, pools
 * the party's units and calls the bonus-action applier when the character is among them. The
 * description swaps its [BONUS] token for the configured point count.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "GlintConditionalBonusActionEffect", menuName = "MetalSlug/SpecialActions/Effects/GlintConditionalBonusActionEffect")]
    internal class GlintConditionalBonusActionEffect : SpecialActionEffect
    {
        // --- Fields ---

        [SerializeField] private int _bonusActionPoints = 1;

        [SerializeField] private ApplyBonusAction _applyBonusAction = null;

        [SerializeField, ContextualizedText] private string _description = "Grants [BONUS] additional actions";
        [Header("Bonus")]
        [SerializeField] private int _bonusTargetIndex = 0;
        [SerializeField] private CharacterParty _characterParty = null;


        // --- SpecialActionEffect ---

        public override EffectDescription GetDescription()
        {
            // Each "[BONUS]" is replaced by the count formatted through ToCulture, so with the
            // default of 1 the text reads "Grants 1 additional actions".
            return new EffectDescription(_description.Replace("[BONUS]", _bonusActionPoints.ToCulture()));
        }

        public override IEnumerator Run(SAContext context)
        {
            GetTarget(context, out var target);

            // The pooled unit list is only valid inside this using block, so the membership check
            // and the grant must both happen here.
            using (_characterParty.PoolUnits(true, out var list))
            {
                // Check if target is in list of member
                if (list.Contains(target))
                {
                    // The points go to context.user, not to the target; the target only decides
                    // whether they are granted.
                    yield return _applyBonusAction.AddBonusAction(context.user, _bonusActionPoints, context.ability);
                }

            }
        }

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;


        // --- Private methods ---

        private void GetTarget(SAContext context, out CharacterInstance unit)
        {
            var node = context.GetQueuedTarget(_bonusTargetIndex);

            // A missing queued target falls back to context.targetNode only while the action has
            // not yet run; once it has run, a missing queued target stays null.
            if (!context.hasBeenRun && node == null)
            {
                node = context.targetNode;
            }

            context.tacticMap.TryFindCharacterOnNode(node, out unit);
        }
    }
}
