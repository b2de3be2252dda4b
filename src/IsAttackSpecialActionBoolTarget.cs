/*
 * Mirrors whether the currently selected special action counts as an attack into a BoolTarget. The
 * value is recomputed on every SAContext.onValueChanged event from Awake until OnDestroy. Awake
 * computes it once before subscribing, so the target starts correct even if no change ever fires.
 */
using System;
using UnityEngine;
using Rentetor.Tools.ValueTarget;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class IsAttackSpecialActionBoolTarget : MonoBehaviour
    {
        [SerializeField]
        private SpecialActionContextReference _context;

        [SerializeField]
        private BoolTarget _target;

        /// <summary>
        /// Built once and then reused, so every subscribe and unsubscribe passes the same delegate
        /// instance.
        /// </summary>
        private Action _onContextChangedAction;
        private Action OnContextChangedAction
        {
            get => _onContextChangedAction ?? (_onContextChangedAction = OnContextChanged);
        }

        private void Awake()
        {
            OnContextChanged();
            Register(true);
        }

        private void OnDestroy()
        {
            Register(false);
        }

        private void Register(bool toggle)
        {
            // Removing first means that calling Register(true) twice never leaves a duplicate
            // subscription.
            SAContext.onValueChanged -= OnContextChangedAction;

            if (toggle)
                SAContext.onValueChanged += OnContextChangedAction;
        }

        private void OnContextChanged()
        {
            bool value = false;
            // A missing context, an empty context or no selected action gives false. Otherwise
            // IsAttack wins, and a plain SpecialAction falls back to HasAttackEffect. Any other
            // proxy type stays false.
            if (_context.IsNull() || !_context.HasValue || _context.Object.selectedSpecialAction.IsNull())
                value = false;
            else if (_context.Object.selectedSpecialAction.IsAttack())
                value = true;
            else if (_context.Object.selectedSpecialAction is SpecialAction sa)
                value = sa.HasAttackEffect();

            _target.SafeSetValue(value);
        }
    }
}
