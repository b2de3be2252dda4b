using System.Collections;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.SpecialActions
{
    /// <summary>
    /// Counts one use of the ability that gives the action just used, for its user: what cooldown,
    /// once-a-turn and limited-use conditions read.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(RecordAbilityUsesSaPostProcessor), menuName = "MetalSlug/TacticMap/SpecialActionPostProcess/" + nameof(RecordAbilityUsesSaPostProcessor))]
    internal class RecordAbilityUsesSaPostProcessor : SpecialActionPostProcessor
    {
        [SerializeField] private AbilityUsesCount _abilityUsesCount;
        [SerializeField] private AbilitySpecialActionsTable _abilitySpecialActionsTable;

        /// <summary>Counts the use at once; there is nothing to play, so no routine is handed out.</summary>
        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            postProcess = null;
            if (_abilitySpecialActionsTable.TryGetFirstKey(context.selectedSpecialAction, out Ability ability))
            {
                _abilityUsesCount.IncrementUses(context.user, ability);
            }

            return false;
        }
    }
}
