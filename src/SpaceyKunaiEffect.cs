/*
 * Dashes the user along a straight line of tiles toward the target, attacking each tile on the way
 * that holds a target. Preview and run both rebuild the path with PoolPath. PoolPath has the
 * target condition fill the traversed nodes and the subset of them that hold targets. UpdateEffect
 * shows the path, and shows the merged attacks from the last node. Run registers the move, plays
 * the start animation and launches the attacks staggered by frames. It then moves the user to the
 * path's end, plays the end animation (a variant when the bonus triggers), waits for the attacks
 * and runs the post-processing. Lists and the path come from pools and are released by using
 * declarations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Attacks;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    class SpaceyKunaiEffect : SpecialActionEffect, IAttackEffect, IPathEffect
    {
        [Header("Attack")]
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        
        [Header("Path")]
        [SerializeField] private PathPostProcess _pathPostProcess;
        [SerializeField] private WildRideCanReachTargetCondition _targetCondition;

        [Header("Anims and Audio")]
        [SerializeField] private string _startAnim = "spaceyKunaiStart";
        [SerializeField] private string _endAnim = "spaceyKunaiEnd";
        [SerializeField] private string _endAnimBonus = "spaceyKunaiEndAlt";
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _startSFX;
        [SerializeField] private AudioEvent _endSFX;
        [SerializeField] private FxAnimationEffect.Config _fxConfig;
        /// <summary>
        /// Picked per hit by index modulo the list size, so the effects cycle through the list.
        /// </summary>
        [SerializeField] private List<SOrientedFx> _fxs;
        
        [Header("FX")]
        [SerializeField] private int _framesIfNoHit = 3;
        /// <summary>
        /// Delay between starting one attack and the next; earlier attacks keep running at the same
        /// time.
        /// </summary>
        [SerializeField] private int _framesBetweenHits = 3;
        
        [Header("Targets count bonus")]
        [SerializeField] private int _minimumUnitsHitForBonus = 3;
        /// <summary>
        /// When set, units killed are counted toward the bonus instead of units hit.
        /// </summary>
        [SerializeField] private bool _requiresKillsForBonus;
        /// <summary>
        /// Run one after another at the end of PostProcess when the bonus triggers.
        /// </summary>
        [SerializeField] private List<SpecialActionEffect> _bonusEffects;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override void UpdateEffect(SAContext context)
        {
            using var pool1 = PoolableList<Node>.Pool(out var nodes);
            using var pool2 = PoolableList<Node>.Pool(out var nodesWithTargets);
            using var path = PoolPath(context, nodes, nodesWithTargets, out var pathResult);
            // Nothing is previewed when the target condition cannot build a path.
            if (!pathResult)
                return;

            context.PreviewPath(path);
            
            bool hasTwoNodes = nodes.Count > 1;
            // The travel direction runs from the first node to the second, and is None for a
            // single-node path.
            EDirection toNextNode = hasTwoNodes ? nodes[1].DirectionFrom(nodes[0]) :  EDirection.None;
            Node currentNode = context.user.CurrentNode;
            
            using var pool3 = PoolableList<AttackContext>.Pool(out var attacks);
            foreach (Node node in nodesWithTargets)
            {
                Node simulatedNode;
                // The user is placed, for simulation only, on the tile just past each target along
                // the travel direction, so the attack is built from that tile.
                if (hasTwoNodes)
                {
                    simulatedNode = context.tacticMap.Neighbour(node, toNextNode);
                    context.user.SimulateNode(simulatedNode);
                }
                
                // The created attacks are collected into attacks, which is later merged for
                // display.
                WildRideEffect.TryCreateAttack(context, _attackFactory, node, attacks, out var attack);
            }

            if (attacks.Count > 0)
            {
                using var merge = attacks.PoolMerge();
                // The merged attacks are shown from the final node of the dash.
                context.ShowAttack(nodes.Last(), merge);
            }
            
            // The user's real tile is restored after the loop; otherwise the user would stay on
            // the last simulated tile.
            context.user.SimulateNode(currentNode);
        }

        public override IEnumerator Run(SAContext context)
        {
            using var pool1 = PoolableList<Node>.Pool(out var nodes);
            using var pool2 = PoolableList<Node>.Pool(out var nodesWithTargets);
            using var path = PoolPath(context, nodes, nodesWithTargets, out var result);
            if (!result)
            {
                Debug.LogError("SpaceyKunaiEffect could not be run!", this);
                yield break;
            }

            // The path is registered as a move before any animation plays.
            context.AddMove(path);

            // A successful FillNodes is relied on to give at least two nodes, as PoolPath also
            // reads nodes[1].
            EDirection direction = nodes[0].DirectionTo(nodes[1]);
            CharacterInstanceView userView = context.user.View;
            
            _audioPlayer.SafePlay(_startSFX);
            // The shadow stays hidden during the dash and comes back on arrival.
            context.user.ShowShadow(false, true);
            yield return userView.PlayAnimRoutine(_startAnim, direction, null, true);

            using var pool3 = PoolableList<WaitForRentetorCoroutine>.Pool(out var routines);
            using var pool4 = PoolableList<AttackContext>.Pool(out var attacks);
            yield return PerformAttacks(context, nodesWithTargets, routines, attacks);
            
            _audioPlayer.SafePlay(_endSFX);
            // The user is set on the path's end after all attacks have started and before the end
            // animation.
            context.user.SetNode(path.Target);

            context.user.ShowShadow(true, true);
            // The bonus is judged from the attacks that PerformAttacks collected.
            string anim = TriggerBonus(attacks) ? _endAnimBonus : _endAnim;
            yield return userView.PlayAnimRoutine(anim, direction, null, false);
            userView.ResetDirection(direction);

            // Waits for every attack routine, since those routines ran alongside the end
            // animation, before the path and attacks are post-processed.
            yield return CoroutineHelper.WaitForRoutines(routines);
            yield return PostProcess(context, path, attacks);
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        private PathContext PoolPath(SAContext context, List<Node> nodes,
            List<Node> nodesWithTargets, out bool result)
        {
            // The pooled path is returned even on failure, so the caller's using declaration
            // always releases it.
            PathContext path = StaticPooler<PathContext>.Get();
            result = _targetCondition.FillNodes(nodes, context, context.targetNode, nodesWithTargets);
            if (result)
            {
                path.SetOwner(context.user);
                path.SetGraph(context.tacticMap);
                path.path.Nodes.AddRange(nodes);
                EDirection direction = nodes[0].DirectionTo(nodes[1]);
                // One line covers every node, from the first to the last, in the initial
                // direction.
                path.AddLine(0, nodes.Count - 1, direction);
            }
            return path;
        }

        private IEnumerator PerformAttacks(SAContext context, List<Node> nodes, List<WaitForRentetorCoroutine> routines, List<AttackContext> attacks)
        {
            foreach (Node node in nodes)
            {
                if (WildRideEffect.TryCreateAttack(context, _attackFactory, node, attacks, out var attack))
                {
                    // Taken after the new attack has been added, so the first hit uses index 1; it
                    // selects the FX entry.
                    int index = attacks.Count;
                    // The attacks are switched out of dummy mode only here in the run; the preview
                    // does not do this.
                    attack.SetIsDummy(dummy: false);
                    // Started without waiting and added to routines, so Run can wait for all of
                    // them later.
                    CoroutineHelper.StartAndAddRoutine(PerformAttack(context, attack, index), routines);
                    yield return Tick.WaitForFrames(_framesBetweenHits);
                }
            }

            if (attacks.IsNullOrEmpty())
            {
                yield return Tick.WaitForFrames(_framesIfNoHit);
            }
        }
        
        private IEnumerator PerformAttack(SAContext context, AttackContext attack, int index)
        {
            // The front or back FX is chosen from the attack's direction.
            bool isFront = CharacterInstanceView.IsFront(attack.Direction);
            FxHandle fx = _fxs.GetModulo(index).Get(isFront);
            var fxRoutine = FxAnimationEffect.Play(fx, _fxConfig, context, attack.Pivot).StartCoroutine();
            yield return _attackManager.SafeAttack(attack);
            // Finishes only once both the attack and its FX are done.
            yield return fxRoutine;
        }

        private IEnumerator PostProcess(SAContext context, PathContext path, List<AttackContext> attacks)
        {
            yield return _pathPostProcess.SafePostProcess(path);
            
            if (attacks.Count > 0)
            {
                using AttackContext merge = attacks.PoolMerge();
                yield return _attackPostProcess.SafePostProcess(merge);
            }

            if (TriggerBonus(attacks))
            {
                foreach (var effect in _bonusEffects)
                {
                    yield return effect.Run(context);
                }
            }
            
            // The attack contexts are freed only after TriggerBonus has read them.
            attacks.FreeAndClear();
        }

        private bool HasBonus() => _minimumUnitsHitForBonus > 0;
        
        private bool TriggerBonus(List<AttackContext> attacks)
        {
            if (!HasBonus())
                return false;

            int unitsOrBoss = 0;
            foreach (var attack in attacks)
            {
                if (_requiresKillsForBonus)
                    unitsOrBoss += attack.CountEnemiesOrBossKilledRecursive();
                else
                    unitsOrBoss += attack.CountEnemiesOrBossHitRecursive();
            }
            // With a minimum of 3, attacks that hit 1 and 2 units sum to 3 and trigger the bonus.
            return unitsOrBoss >= _minimumUnitsHitForBonus;
        }

        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            // Reports the user as the only moved character, added once even if it is already in
            // the list.
            targets.AddNotNullNoDuplicate(context.user);
        }
        
        [Serializable]
        private struct SOrientedFx
        {
            public FxHandle front;
            public FxHandle back;

            public FxHandle Get(bool isFront)
            {
                if (!isFront)
                    return back;
                return front;
            }
        }
    }
}
