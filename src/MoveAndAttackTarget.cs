/*
 * Moves the character standing on one queued node to another node along a straight two-node path,
 * and fires an attack from the user toward the landing node. UpdateEffect previews both: it
 * simulates the moved unit on the target and shows the path and the attack. CleanBeforeUpdate,
 * CleanPrepare and Run undo that simulation first. Run keeps the path and the attack in properties
 * until the move, the attack and both post-processes finish, then disposes and clears them.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions.Move;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Damage;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class MoveAndAttackTarget : SpecialActionEffect, IPathEffect, IAttackEffect
    {
        /// <summary>
        /// Queue slot holding the node of the character to move; GetOrigin reads it.
        /// </summary>
        [SerializeField] private int _unitTargetIndex = 0;
        /// <summary>
        /// Queue slot holding the destination node, read only when the action is validated or
        /// _alwaysUseTargetQueue is set.
        /// </summary>
        [SerializeField] private int _targetNodeIndex = 1;
        [SerializeField] private bool _alwaysUseTargetQueue = false;

        /// <summary>
        /// Optional; when it is null, MoveStrategy yields null and PerformMove just places the
        /// owner on the target node.
        /// </summary>
        [SerializeField]                    Move.MoveTargetStrategy moveStrategy;

        [SerializeField] private PathPostProcess _pathPostProcess = null;

        [SerializeField] private AttackFactory    _attackFactory = null;
        [SerializeField] private AttackManager    _attackManager = null;
        [SerializeField] private AttackPostProcess _attackPostProcess = null;

        [SerializeField] private ApplyDamage _applyDamage = null;
        [SerializeField] private bool _skipHitAnim = true;

        /// <summary>
        /// Path and Attack are set only between Run and their post-processing, which dispose them
        /// and set them back to null.
        /// </summary>
        private PathContext  Path { get; set; } = null;
        /// <summary>
        /// The previewed unit and the node it really stood on, so ResetPathNode can put it back.
        /// </summary>
        private CharacterInstance PreviewUnit { get; set; } = null;
        private Pathfinding.Node TargetUnitPreviousNode { get; set; } = null;
        private AttackContext Attack { get; set; } = null;

        public override EffectDescription GetDescription() => new EffectDescription(string.Empty);

        public override void CleanBeforeUpdate(SAContext context)
        {
            ResetPathNode();
        }
        public override void UpdateEffect(SAContext context)
        {
            // The path is disposed when the preview ends; only the simulated node outlasts it,
            // recorded in PreviewUnit and TargetUnitPreviousNode.
            using(PathContext path = GetPath(context, out bool success)) 
                if(success)
                {
                    context.PreviewPath(path);
                    PreviewUnit = path.Owner;
                    // The real node is stored before simulating, otherwise ResetPathNode would
                    // have nothing to restore.
                    TargetUnitPreviousNode = path.Owner.CurrentNode;
                    PreviewUnit.SimulateNode(path.Target);
                    // Called after SimulateNode, matching Run, which also builds its attack while
                    // the owner is simulated on the target.
                    UpdateEffectAttack(context, path);
                }
        }
        public override IEnumerator Run(SAContext context)
        {
            // Undoes any preview simulation so the real move starts from the unit's true node.
            ResetPathNode();

            Path = GetPath(context, out bool success);
            if(!success)
            {
                Debug.LogError(name + " couldn't find a path!", this);
                // A failed path was still taken from the pool, so it is freed before giving up.
                StaticPooler.Free<PathContext>(Path);
                Path = null;
                yield break;
            }

            // The attack is built while the owner is simulated on Path.Target; the scope ends
            // before AddMove records the real move.
            using(SimulateUnitNodeScope.Pool(Path.Owner, Path.Target)) 
                Attack = GetAttack(context, Path);

            context.AddMove(Path);

            // The attack coroutine starts before the move so both play together, and it is awaited
            // only after PerformMove returns. Attack must be set before PerformMove because
            // MoveStrategy reads it.
            WaitForRentetorCoroutine performAttack = _attackManager.SafeAttack(Attack).StartCoroutine();

            yield return PerformMove(context);
            yield return performAttack;

            // Attack post-processing runs before path post-processing; each disposes its context
            // and clears its property.
            yield return PostProcessAttack(context);
            yield return PostProcessPath();
        }
        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }
        public override IEnumerator CleanPrepare(SAContext context)
        {
            ResetPathNode();
            context.ClearView();
            return base.CleanPrepare(context);
        }

        /// <summary>
        /// Adds the character the map reports on the target node from TryGetTargets; that target is
        /// assigned even when TryGetTargets returns false.
        /// </summary>
        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            TryGetTargets(context, out Pathfinding.Node _, out Pathfinding.Node target, out CharacterInstance _);
            if(target != null && context.tacticMap.TryFindCharacterOnNode(target, out CharacterInstance unit))
                targets.AddNotNullNoDuplicate(unit);
        }


        /// <summary>
        /// Restores the previewed unit to its recorded node, then forgets both, so a second call or
        /// a call with nothing previewed changes nothing.
        /// </summary>
        private void ResetPathNode()
        {
            if(PreviewUnit.IsNotNull() && TargetUnitPreviousNode != null)
            {
                PreviewUnit.SimulateNode(TargetUnitPreviousNode);
            }

            PreviewUnit = null;
            TargetUnitPreviousNode = null;
        }

        /// <summary>
        /// Takes a PathContext from the pool and returns it even on failure, so callers must
        /// dispose or free it. On success it holds two nodes, origin then target, joined by one
        /// line from index 0 to 1 in the direction DirectionToNotAligned gives.
        /// </summary>
        private PathContext GetPath(SAContext context, out bool success)
        {
            PathContext path = StaticPooler<PathContext>.Get();
            path.SetGraph(context.tacticMap);
            path.SetIgnoreAnimations();

            if(TryGetTargets(context, out var origin, out var target, out var unitTarget))
            {
                path.SetOwner(unitTarget);
                path.path.Nodes.Add(origin);
                path.path.Nodes.Add(target);

                EDirection lineDirection = origin.DirectionToNotAligned(target);

                path.AddLine(0, 1, lineDirection);

                success = true;
            }
            else
            {
                success = false;
            }
            return path;
        }

        /// <summary>
        /// Validated actions, or any action when _alwaysUseTargetQueue is set, read both nodes from
        /// the queue. While targeting with a non-empty queue, the destination is the hovered
        /// context.targetNode instead. The call succeeds only when both nodes exist and differ, a
        /// character stands on origin, and target is in validTargets. For example, with slot 0
        /// queued and the cursor on that same node, origin equals target and it fails.
        /// </summary>
        private bool TryGetTargets(SAContext context, out Pathfinding.Node origin, out Pathfinding.Node target, out CharacterInstance unitTarget)
        {
            if(_alwaysUseTargetQueue || context.validated)
            {
                origin = GetOrigin(context);
                target = context.GetQueuedTarget(_targetNodeIndex);
            }
            else if(context.EmptyQueue)
            {
                origin = null;
                target = null;
            }
            else
            {
                origin = GetOrigin(context);
                target = context.targetNode; 
            }
            if(origin != null && target != null && origin != target&& context.tacticMap.TryFindCharacterOnNode(origin, out unitTarget) && context.validTargets.Contains(target))
            {
                return true;
            }
            // unitTarget can be unassigned when an earlier condition short-circuits, so it is set
            // here; origin and target keep their values.
            unitTarget = null;
            return false;
        }

        private Pathfinding.Node GetOrigin(SAContext context)
        {
            return context.GetQueuedTarget(_unitTargetIndex);
        }

        /// <summary>
        /// Afterwards the owner's node matches Path.Target if the owner survived, whatever the
        /// strategy did.
        /// </summary>
        private IEnumerator PerformMove(SAContext context)
        {
            yield return MoveStrategy(context);

            if(Path.Owner.Alive && Path.Owner.CurrentNode != Path.Target)
            {
                Path.Owner.SetNode(Path.Target);
            }
        }

        /// <summary>
        /// Tells the strategy whether the planned attack kills the moved unit and, if so, the
        /// revive result; canRevive stays at its default when the unit does not die.
        /// </summary>
        private IEnumerator MoveStrategy(SAContext context)
        {
            bool die = Attack != null ? Attack.WillBeKilled(Path.Owner) : false;
            ECanRevive canRevive = die ? _applyDamage.CanRevive(Path.Owner) : default;

            return moveStrategy != null ? moveStrategy.PerformMove(new Move.MoveTargetStrategy.SContext { context = context, path = Path, die = die, canRevive = canRevive }) : null;
        }

        /// <summary>
        /// The path is disposed once its post-process finishes, and then the property is cleared.
        /// </summary>
        private IEnumerator PostProcessPath()
        {
            using(Path) 
                yield return _pathPostProcess.PostProcess(Path);
            Path = null;
        }

        /// <summary>
        /// Builds a throwaway attack only for display; the using declaration disposes it when the
        /// method returns.
        /// </summary>
        private void UpdateEffectAttack(SAContext context, PathContext path)
        {
            using AttackContext attack = GetAttack(context, path);
            Preview(context, path.Target, attack);
        }

        /// <summary>
        /// The attack goes from the user's current node to the path's landing node. It is marked
        /// non-dummy, follows _skipHitAnim for the hit animation, and costs zero.
        /// </summary>
        private AttackContext GetAttack(SAContext context, PathContext path)
        {
            Pathfinding.Node origin = context.user.CurrentNode;
            Pathfinding.Node target = path.Target;

            AttackContext attack = CreateAttack(context, origin, target);
            attack.SetIsDummy(false, false);
            attack.NoHitAnim = _skipHitAnim;
            attack.SetCost(0);
            return attack;
        }

        private AttackContext CreateAttack(SAContext context, Pathfinding.Node origin, Pathfinding.Node target)
        {
            return context.CreateAttack(origin, target, _attackFactory);
        }

        private IEnumerator PostProcessAttack(SAContext context)
        {
            using(Attack) 
            {
                yield return _attackPostProcess.SafePostProcess(Attack);
                yield return CustomPostProcessAttack(context, Attack);
            }
            Attack = null;
        }

        private void Preview(SAContext context, Pathfinding.Node target, AttackContext attack)
        {
            context.ShowAttack(target, attack);
        }
        /// <summary>
        /// Hook run inside the attack's using block, after its post-process and before disposal;
        /// the base returns null and so yields nothing.
        /// </summary>
        protected virtual IEnumerator CustomPostProcessAttack(SAContext context, AttackContext attack)
        {
            return null;
        }
    }
}
