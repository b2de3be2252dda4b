/*
 * Keeps a BoolTarget in step with whether the selected special action has a path effect. The value
 * is recomputed each time SAContext.onValueChanged fires between Awake and OnDestroy. It is pushed
 * once in Awake before subscribing, so the target starts correct without waiting for a change.
 */
using System;
using UnityEngine;
using Rentetor.Tools.ValueTarget;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class IsPathSpecialActionBoolTarget : MonoBehaviour
    {
        [SerializeField]
        private SpecialActionContextReference _context;

        [SerializeField]
        private BoolTarget _target;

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
            // Unsubscribing first makes repeated Register(true) calls harmless, and
            // Register(false) only removes the handler.
            SAContext.onValueChanged -= OnContextChangedAction;

            if (toggle)
                SAContext.onValueChanged += OnContextChangedAction;
        }

        private void OnContextChanged()
        {
            bool value = false;
            // Only a SpecialAction can report true here. A missing context or selection, or any
            // other selected proxy type, leaves the value false.
            if (_context.IsNull() || !_context.HasValue || _context.Object.selectedSpecialAction.IsNull())
                value = false;
            else if (_context.Object.selectedSpecialAction is SpecialAction sa)
                value = sa.HasPathEffect();

            _target.SafeSetValue(value);
        }
    }
}
