/*
 * Moves the acting user to the hovered node along a path built by a path factory. The preview
 * appears only when that node is a valid target. Run records the move, waits for the user to walk
 * the path, then post-processes it; the path is disposed when the coroutine ends.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverheadMoveToTargetEffect", menuName = "MetalSlug/SpecialActions/Effects/OverheadMoveToTargetEffect")]
    internal class OverheadMoveToTargetEffect : SpecialActionEffect, IPathEffect
    {
        [Header("Description")]
        [SerializeField, ContextualizedText] private string _description = string.Empty;

        [Header("Path")]
        [SerializeField] private PathFactory _pathFactory = default;
        [SerializeField] private PathPostProcess _pathPostProcess = default;

        public override EffectDescription GetDescription() => new(_description);

        public override void UpdateEffect(SAContext context)
        {
            // An invalid hovered node shows no preview at all.
            if(!context.validTargets.Contains(context.targetNode))
                return;

            using PathContext path = _pathFactory.CreatePath(context.tacticMap, context.user, context.targetNode);
            context.PreviewPath(path);
        }
        public override IEnumerator Run(SAContext context)
        {
            using PathContext path = _pathFactory.CreatePath(context.tacticMap, context.user, context.targetNode);
            context.AddMove(path);
            yield return context.user.SetPath(path);
            yield return _pathPostProcess.PostProcess(path);
        }
        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }
        /// <summary>
        /// Only the user moves, so the user is the only unit reported.
        /// </summary>
        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            targets.AddNotNullNoDuplicate(context.user);
        }
    }
}
