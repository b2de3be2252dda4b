/*
 * Moves the user from its node to the targeted node, either at once or in a straight, timed jump
 * with optional loop and landing animations. During targeting, each update previews a two-node
 * path and simulates the user standing on the target. That simulation is disposed before the next
 * update and by CleanPrepare. Run builds its own path, and a configured post process consumes it
 * either at the end of Run or in Clean. Clean then waits for the landing animation.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    
    [CreateAssetMenu(fileName = "JumpToTargetEffect", menuName = "MetalSlug/SpecialActions/Effects/JumpToTargetEffect")]
    
    internal class JumpToTargetEffect : SpecialActionEffect
    {
        [SerializeField, ContextualizedText] 
        private string _description = "Jumps to the target node";

        [Header("Anims")]
        [SerializeField] private bool _instant = false;
        [SerializeField] private string _loopAnim = "";
        [SerializeField] private string _endAnim = "";
        [SerializeField] private bool _endAnimIsBlocking = false;

        [SerializeField] private float _jumpSpeed = 1;
         
        [Header("Post Process")]
        [SerializeField] private bool _postProcessOnClean = false;
        [SerializeField] private PathPostProcess _pathPostProcess;

        /// <summary>
        /// Path built by Run and held here until PostProcess disposes it; null means it has been
        /// used up or was never built.
        /// </summary>
        private PathContext RunPath { get; set; }
        private SimulateUnitNodeScope Simulation { get; set; }
        /// <summary>
        /// Landing animation started by Jump and left running unless _endAnimIsBlocking is set;
        /// Clean waits for it.
        /// </summary>
        private WaitForRentetorCoroutine EndAnim { get; set; }

        public override EffectDescription GetDescription()
        {
            return new (_description);
        }

        public override void UpdateEffect(SAContext context)
        {
            // The preview path is needed only for the preview call and goes back to its pool at
            // the end of this method.
            using var path = PoolPath(context);
            
            context.PreviewPath(path);
            // Kept until CleanBeforeUpdate or CleanPrepare disposes it, so only one simulation
            // exists at a time.
            Simulation = SimulateUnitNodeScope.Pool(context.user, path.Target);
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
            ClearSimulation();
        }

        public override IEnumerator Run(SAContext context)
        {
            RunPath = PoolPath(context);

            if (_instant)
            {
                var target = RunPath.Target;
                context.user.SetNode(target);
            }
            else
            {
                yield return Jump(context);
            }

            if (_postProcessOnClean == false)
            {
                yield return PostProcess();
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            if (_postProcessOnClean)
            {
                yield return PostProcess();
            }

            yield return EndAnim;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            ClearSimulation();
            return base.CleanPrepare(context);
        }

        /// <summary>
        /// Builds a pooled path holding the current node followed by the target node; the caller
        /// owns it and must dispose it.
        /// </summary>
        private PathContext PoolPath(SAContext context)
        {
            var path = StaticPooler<PathContext>.Get();
            path.path.Nodes.Add(context.user.CurrentNode);
            var target = GetTarget(context);
            path.path.Nodes.Add(target);
            path.SetOwner(context.user);
            path.SetGraph(context.tacticMap);
            
            return path;
        }
        
        private IEnumerator Jump(SAContext context)
        {
            var targetNode = GetTarget(context);
            var targetPosition = targetNode.ElevatedPosition;
            var distance = Vector3.Distance(context.Origin.ElevatedPosition, targetPosition);
            // The duration is distance over speed, so a 4-unit jump at speed 2 takes 2 seconds,
            // and a speed of zero or less gives 1 second.
            var time = _jumpSpeed > 0 ? distance / _jumpSpeed : 1;

            if (_loopAnim.IsNullOrEmpty() == false)
            {
                var direction = context.user.CurrentNode.DirectionToNotAligned(targetNode);
                context.user.LoopAnim(_loopAnim, direction);
            }
            
            yield return context.user.transform.LerpPosition(time, targetPosition);
            EndAnim = context.user.PlayAnimThenIdle(_endAnim).StartCoroutine();
            // The unit's node changes only after the movement finishes, while the landing
            // animation may still be playing.
            context.user.SetNode(targetNode);

            if (_endAnimIsBlocking)
            {
                yield return EndAnim;
            }
        }

        private IEnumerator PostProcess()
        {
            // Once the path has been used up, any later call does nothing.
            if (RunPath == null)
            {
                yield break;
            }

            using (RunPath)
            {
                yield return _pathPostProcess.SafePostProcess(RunPath);
            }
                
            RunPath = null;
        }

        private Node GetTarget(SAContext context) => context.targetNode;

        private void ClearSimulation()
        {
            if (Simulation != null)
            {
                Simulation.Dispose();
                Simulation = null;
            }
        }
    }
}
