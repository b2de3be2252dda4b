/*
 * After a special action that starts inside an electric mine's area, gives the Energize and
 * Dynamize rewards. These rewards come either from the user's abilities or from effects on the
 * action itself. Only the abilities give bonus action or movement points. An effect alone just
 * adds to the ability's use count. The two rewards are checked separately, so one action can
 * trigger both.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(ElectricMinesSaPostProcessor), menuName = "MetalSlug/TacticMap/SpecialActionPostProcess/" + nameof(ElectricMinesSaPostProcessor))]
    public class ElectricMinesSaPostProcessor : SpecialActionPostProcessor
    {
        [SerializeField]
        private AbilityUsesCount _abilityUsesCount;
        [SerializeField]
        private AoeComputer _aoeComputer;

        [Header("Energize")]
        [SerializeField]
        private Ability _energize;
        [SerializeField]
        private int _bonusActionPoints = 1;
        [SerializeField]
        private ApplyBonusAction _applyBonusAction;

        [Header("Dynamize")]
        [SerializeField]
        private Ability _dynamize;
        [SerializeField]
        private int _bonusMovementPoints = 3;
        [SerializeField]
        private ApplyBonusMovement _applyBonusMovement;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            // Because && binds tighter than ||, this skips the action when it has no source of
            // Energize and no source of Dynamize, or when its origin lies outside every mine area.
            // For example, a user with only Dynamize whose origin lies in a mine area passes the
            // check. The area test only runs once a source exists.
            if ((!context.user.HasAbility(_energize) && !context.selectedSpecialAction.TryGetFirstEffect(out EnergizeEffect _)) &&
                (!context.user.HasAbility(_dynamize) && !context.selectedSpecialAction.TryGetFirstEffect(out DynamizeEffect _)) ||
                !IsInAOE(context))
            {
                postProcess = default;
                return false;
            }

            postProcess = PostProcess(context);
            return true;
        }

        /// <summary>
        /// Checks each electric mine on the map in turn and stops at the first mine whose area
        /// holds the action's origin. Each mine's node pool is returned before the next mine is
        /// checked.
        /// </summary>
        private bool IsInAOE(SAContext context)
        {
            using var minesPool = context.tacticMap.PoolPropModules<ElectricMine>(out var mines);
            foreach (var mine in mines)
            {
                using var aoeNodesPool = mine.PoolAoeNodes(context.tacticMap, _aoeComputer, out var aoeNodes);
                if (aoeNodes.Contains(context.Origin))
                {
                    return true;
                }
            }

            return false;
        }

        private IEnumerator PostProcess(SAContext context)
        {
            // The ability takes priority over the effect. Both count a use, but only the ability
            // grants bonus action points.
            if (context.user.HasAbility(_energize))
            {
                _abilityUsesCount.IncrementUses(context.user, _energize);
                yield return _applyBonusAction.AddBonusAction(context.user, _bonusActionPoints, _energize);
            }
            else if (context.selectedSpecialAction.TryGetFirstEffect(out EnergizeEffect _))
            {
                _abilityUsesCount.IncrementUses(context.user, _energize);
            }

            // Dynamize is checked on its own, whatever happened with Energize above.
            if (context.user.HasAbility(_dynamize))
            {
                _abilityUsesCount.IncrementUses(context.user, _dynamize);
                yield return _applyBonusMovement.AddBonusMovementFeedback(context.user, _bonusMovementPoints, _dynamize);
            }
            else if (context.selectedSpecialAction.TryGetFirstEffect(out DynamizeEffect _))
            {
                _abilityUsesCount.IncrementUses(context.user, _dynamize);
            }
        }
    }
}
