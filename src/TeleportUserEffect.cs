/*
 * Moves the user straight to a queued target node as a two-node path, previewing that path while
 * targeting and applying it when run. Prepare records the user's starting node so previews can
 * snap the simulated position back to it. Each UpdateEffect builds a throwaway path, while Run
 * keeps its path in Path until the post-process consumes and disposes it. Depending on
 * configuration, that post-process happens at the end of Run or during Clean. FillMoved reports
 * the user as the moved character.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class TeleportUserEffect : SpecialActionEffect, IPathEffect
    {
        [SerializeField, Tools.ContextualizedText] private string _description = "Teleport User";
        [SerializeField] private PathPostProcess _pathPostProcess;
        [SerializeField] private int _teleportTargetIndex;
        /// <summary>
        /// When set, the path post-process waits until Clean instead of running at the end of Run.
        /// </summary>
        [SerializeField] private bool _postProcessOnClean;

        /// <summary>
        /// Node the user stood on when the effect was prepared. Previews fall back to it, and
        /// CleanPrepare clears it.
        /// </summary>
        private Node UserNode { get; set; }
        /// <summary>
        /// Path of the last successful Run, held until PostProcess disposes it.
        /// </summary>
        private PathContext Path { get; set; }
        public override IEnumerator Prepare(SAContext context)
        {
            UserNode = context.user.CurrentNode;
            return base.Prepare(context);
        }

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_description);
        }

        public override void UpdateEffect(SAContext context)
        {
            using (PathContext path = GetPath(context, out bool success))
            {
                // The path is previewed only when it was built and the main target is among the
                // valid targets. The simulated position, however, depends on success alone.
                if (success && context.validTargets.Contains(context.targetNode))
                    context.PreviewPath(path);
                context.user.SimulateNode(success ? path.Target : UserNode);
            }
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
            base.CleanBeforeUpdate(context);
            // Undoes any simulated move from the previous preview by putting the user back on the
            // prepared node.
            context.user.SimulateNode(UserNode);
        }

        public override IEnumerator Run(SAContext context)
        {
            context.ClearView();
            // GetPath always hands out a pooled path, so a failed attempt must still be disposed
            // before leaving.
            Path = GetPath(context, out bool success);
            if (!success)
            {
                Path.Dispose();
                Path = null;
                yield break;
            }
            
            // The move is registered with the context, and the owner is placed on the target node,
            // before any post-process runs.
            context.AddMove(Path);
            Path.Owner.SetNode(Path.Target);
            if (!_postProcessOnClean)
                yield return PostProcess();
        }

        public override IEnumerator Clean(SAContext context)
        {
            return _postProcessOnClean ? PostProcess() : CoroutineHelper.NoWait;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            context.ClearView();
            UserNode = null;
            return base.CleanPrepare(context);
        }

        /// <summary>
        /// The target comes from the queued target at the teleport index, not from the main target
        /// node. The moved character is whoever stands on the user's node, or the user itself when
        /// that node equals the target. On success the path holds exactly the start and target
        /// nodes joined by one line facing from start to target; on failure it is returned empty.
        /// Either way the caller owns the returned path and must dispose it.
        /// </summary>
        private PathContext GetPath(SAContext context, out bool success)
        {
            Node userNode = context.user.CurrentNode;
            Node targetNode = context.GetQueuedTarget(_teleportTargetIndex);

            PathContext path = StaticPooler<PathContext>.Get();
            success = false;

            CharacterInstance character;
            if (userNode != null && userNode != targetNode)
                context.tacticMap.TryFindCharacterOnNode(userNode, out character);
            else
                character = context.user;
            
            if (userNode != null && targetNode != null && character.IsNotNull())
            {
                success = true;

                path.path.Nodes.Add(userNode);
                path.path.Nodes.Add(targetNode);
                path.SetOwner(character);
                path.SetGraph(context.tacticMap);
                path.AddLine(0, 1, userNode.DirectionToNotAligned(targetNode));
            }

            return path;
        }

        private IEnumerator PostProcess()
        {
            // The using statement captures the path instance on entry, so clearing Path below
            // still lets that same instance be disposed once the post-process finishes.
            using (Path)
            {
                yield return _pathPostProcess.SafePostProcess(Path);
                Path = null;   
            }
        }

        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            targets.AddNotNullNoDuplicate(context.user);
        }
    }
}
