/*
 * Runs the interactible prop on the target node with a configured context object, provided the
 * prop reports it can be activated; Clean has nothing to undo.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.References;
using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(ActivateInteractibleEffect), menuName = "MetalSlug/SpecialActions/Effects/" + nameof(ActivateInteractibleEffect))]
	class ActivateInteractibleEffect : SpecialActionEffect
	{
        //SERIALIZABLE/PUBLIC FIELDS
        [SerializeField] InteractibleContextReference _contextReference;
        [SerializeField, ContextualizedText] string _description;
        //METHODS

        #region INTERFACE
        public override EffectDescription GetDescription() => new(_description);

        public override IEnumerator Run(SAContext context)
        {
            // A null return means there is no coroutine to wait on, either because the node holds
            // no interactible or because it cannot be activated now.
            if (!context.tacticMap.TryFindPropModule(context.targetNode, out Interactible interactible) || !interactible.CanBeActivated)
                return null;
            // When the node also holds an IAdditionalTargetsInteractible module, this effect
            // returns no coroutine and leaves the prop alone.
            if (context.tacticMap.TryFindPropModuleGeneric<IAdditionalTargetsInteractible>(context.targetNode, out var additional))
                return null;
            // The returned coroutine is the interactible's own run, so the caller waits for its
            // whole activation.
            return interactible.Run(_contextReference.Object);
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }
        #endregion INTERFACE
    }
}
