/*
 * Moves a character instantly from the first queued target node to the current target node, with a
 * vanish and reappear effect. UpdateEffect and Run both get a two-node pooled path from GetPath
 * and dispose of it when done. UpdateEffect only previews the path when the target node is one of
 * the valid targets. Run records the move, plays the disappear effect, changes the owner's node,
 * plays the reappear effect and then runs the path post-process. FillMoved reports the character
 * standing on the target node, so callers can tell who the move affects.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class MagneticRiftTeleportEffect : SpecialActionEffect, IPathEffect
    {
        [SerializeField]
        private PathPostProcess _pathPostProcess;

        [Header("FX")]
        [SerializeField]
        STargetFX _disappear;
        [SerializeField]
        STargetFX _reappear;
        [SerializeField]
        bool _noVisibilityToggle;
        [SerializeField]
        AudioPlayer _audioPlayer;

        [SerializeField, ContextualizedText]
        private string _description = "Teleport an unit on any node in an Electric Mine's AOE.";

        /// <summary>
        /// Effect settings for one phase: the disappear settings or the reappear settings.
        /// framesBeforeTargetFade is how many frames pass after the effect starts before the
        /// character fades, and targetFadeDuration is how long the fade takes.
        /// </summary>
        [System.Serializable]
        struct STargetFX
        {
            public FxSortHandle fx;
            public int framesBeforeTargetFade;
            public float targetFadeDuration;
            public string anim;
            public AudioEvent sfx;
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_description);
        }

        public override void UpdateEffect(SAContext context)
        {
            // GetPath always returns a pooled path, even when it fails, so the using block
            // releases it whether or not it is previewed.
            PathContext path = GetPath(context, out bool success);
            using (path)
            {
                if (success && context.validTargets.Contains(context.targetNode))
                {
                    context.PreviewPath(path);
                }
            }
        }

        public override IEnumerator Run(SAContext context)
        {
            context.ClearView();
            PathContext path = GetPath(context, out bool success);
            using (path)
            {
                // On failure the coroutine ends here, and the using block still returns the path
                // to the pool.
                if (!success)
                {
                    yield break;
                }
                context.AddMove(path);
                // FX plays at target.CurrentNode, so the disappear effect runs at the old node and
                // the reappear effect runs at the new one. Calling SetNode between the two calls
                // is what places each effect correctly.
                yield return FX(context, path.Owner, true);
                path.Owner.SetNode(path.Target);
                yield return FX(context, path.Owner, false);
                yield return _pathPostProcess.SafePostProcess(path);
            }
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            context.ClearView();
            return null;
        }

        PathContext GetPath(SAContext context, out bool success)
        {
            // The first queued target is the node the character leaves from, and
            // context.targetNode is where it lands.
            Node selectedNode = context.GetQueuedTarget(0);
            Node targetNode = TargetNode(context);
            PathContext path = StaticPooler<PathContext>.Get();
            success = false;
            int requiredNodes = context.selectedSpecialAction.RequiredTargetsCount();
            CharacterInstance owner;

            // When the queued node differs from the target, the character on the queued node is
            // moved. Otherwise the user is moved. The IsNotNull check below handles a node that
            // has no character.
            if (selectedNode != null && selectedNode != targetNode)
            {
                context.tacticMap.TryFindCharacterOnNode(selectedNode, out owner);
            }
            else
            {
                owner = context.user;
            }

            if (selectedNode != null && targetNode != null && owner.IsNotNull())
            {
                success = true;
                path.path.Nodes.Add(selectedNode);
                path.path.Nodes.Add(targetNode);
                path.SetOwner(owner);
                path.SetGraph(context.tacticMap);
                // One line segment from path index 0 to index 1, facing from the origin toward the
                // destination.
                path.AddLine(0, 1, selectedNode.DirectionToNotAligned(targetNode));
            }

            //the only scenario for requiredNode>1 is when the trail of teleportations is not over.
            //so the main nodes are not the next targeted node we should be waiting (laser cost is made of 6 discontinuous nodes)
            if (requiredNodes > 1 && selectedNode == targetNode)
            {
                // The path stays filled but is marked failed. For example, with
                // RequiredTargetsCount 2 and the queued node equal to the target, nothing is
                // previewed and Run exits early.
                success = false;
            }

            return path;
        }

        Node TargetNode(SAContext context)
        {
            return context.targetNode;
        }

        /// <summary>
        /// Plays one phase on the character: the animation if one is set, the sound at its current
        /// node, then the pooled effect. After the frame delay it fades the character out on
        /// disappear, or in on reappear, unless _noVisibilityToggle is set.
        /// </summary>
        private IEnumerator FX(SAContext context, CharacterInstance target, bool disappear)
        {
            STargetFX fx = disappear ? _disappear : _reappear;

            if (!fx.anim.IsNullOrWhitespace())
            {
                target.PlayAnim(fx.anim, EDirection.Left).Start();
            }

            _audioPlayer.SafePlay(fx.sfx, target.CurrentNode.ElevatedPosition);

            WaitForRentetorCoroutine playFx = fx.fx.Play(context.tacticMap, target, target.CurrentNode, false).StartCoroutine();

            yield return Tick.WaitForFrames(fx.framesBeforeTargetFade);

            if (!_noVisibilityToggle)
            {
                yield return target.Show(fx.targetFadeDuration, !disappear);
            }

            //waiting for fx is needed because the material or object is released handle that is why we wait before moving the target node to the new node
            yield return playFx;
        }

        /// <summary>
        /// Reports the occupant of the target node, if there is one, without adding a duplicate or
        /// a null.
        /// </summary>
        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            Node targetNode = TargetNode(context);
            if (context.tacticMap.TryFindCharacterOnNode(targetNode, out CharacterInstance target))
            {
                targets.AddNotNullNoDuplicate(target);
            }
        }
    }
}
