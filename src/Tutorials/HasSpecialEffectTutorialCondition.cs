/*
 * A tutorial condition that is true when the selected character's current special action is the
 * referenced one, the referenced context is validated, and the action has at least one listed
 * effect. When no character is selected or any check fails, the result falls back to
 * _ignoreIfNoSpecialAction. That flag therefore decides whether the condition passes when these
 * checks do not hold.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools.Tutorials;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rentetor.MetalSlug.SpecialActions.Tutorials
{
    [CreateAssetMenu(fileName = nameof(HasSpecialEffectTutorialCondition) + ".tutoCondition.asset"
        , menuName = "MetalSlug/Tutorials/" + nameof(HasSpecialEffectTutorialCondition))]
    internal class HasSpecialEffectTutorialCondition : TutorialCondition
    {
        [SerializeField] private bool 									_ignoreIfNoSpecialAction;
        [SerializeField] protected CharacterInstanceReference 			_selectedCharacter;
        [SerializeField] private SpecialActionProxyReference			_selectedAction;
        [SerializeField] private SpecialActionContextReference			_context;
        [SerializeField] private List<SpecialActionEffect>				_effects;

        protected override bool Compute()
        {
            var instance = _selectedCharacter.Object;
            if (instance.IsNull()) return _ignoreIfNoSpecialAction;
            
            var proxy = instance.CurrentSpecialAction;
            // Each test guards the next: only a proxy that is a SpecialAction exposes Effects, and
            // it must also be the referenced action with a validated context.
            if (proxy.IsNotNull() && proxy is SpecialAction action && proxy==_selectedAction.Object && _context.Object.validated)
            {
                // One matching effect from _effects is enough to return true.
                return action.Effects.ContainsAny(_effects);
            }

            return _ignoreIfNoSpecialAction;
        }
    }
}
