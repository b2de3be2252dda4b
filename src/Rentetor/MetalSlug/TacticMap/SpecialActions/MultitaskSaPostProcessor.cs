/*
 * Gives the user bonus action points after a special action, but only if the user had not already
 * used a special action this turn. Maxitask grants the bonus after any action. Multitask grants it
 * only after an action that does not count as an attack.
 */
using System.Collections;
using System.Linq;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.SpecialActions;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(MultitaskSaPostProcessor),
        menuName = "MetalSlug/TacticMap/SpecialActionPostProcess/" + nameof(MultitaskSaPostProcessor))]
    public class MultitaskSaPostProcessor : SpecialActionPostProcessor
    {
        [SerializeField]
        private Ability _multitask;

        [SerializeField]
        private Ability _maxitask;

        [SerializeField]
        private int _bonusActionPoints = 1;

        [SerializeField]
        private ApplyBonusAction _applyBonusAction;
        
        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            // Nothing happens without either ability, or when the user has already used a special
            // action this turn.
            if ((!context.user.HasAbility(_multitask) && !context.user.HasAbility(_maxitask)) ||
                context.tacticMap.HasUsedSpecialActionThisTurn(context.user))
            {
                postProcess = default;
                return false;
            }

            // Maxitask is checked first, so a user with both abilities is credited under Maxitask
            // and the attack check is skipped.
            if (context.user.HasAbility(_maxitask))
            {
                postProcess = _applyBonusAction.AddBonusAction(context.user, _bonusActionPoints, _maxitask);
                return true;
            }
            
            if (context.user.HasAbility(_multitask) && !HasAttack(context))
            {
                postProcess = _applyBonusAction.AddBonusAction(context.user, _bonusActionPoints, _multitask);
                return true;
            }

            postProcess = default;
            return false;
        }

        private bool HasAttack(SAContext context)
        {
            // For a concrete SpecialAction, an effect counts as an attack only if it is an
            // AttackEffect and not a GermiStyleEffect. Any other kind of action falls back to its
            // own IsAttack answer.
            return context.selectedSpecialAction is SpecialAction sa
                ? sa.Effects.Any(e => e is AttackEffect && e is not GermiStyleEffect)
                : context.selectedSpecialAction.IsAttack();
        }
    }
}
