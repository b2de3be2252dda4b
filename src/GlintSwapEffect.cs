/*
 * Swaps the characters on two targeted nodes by making each vanish and reappear on the other's
 * node, then attacks the character that came from the second node if it is an enemy. GetTargets
 * resolves both nodes and their occupants, and UpdateEffect, Run and FillMoved all go through it.
 * During preview, PreviewPaths builds two-node paths and pooled simulation scopes,
 * UpdateEffectAttack shows the attack, and UpdateEffect then frees the simulations. In Run both
 * characters teleport at the same time, the attack follows, and when a path post-process is set
 * each surviving character's move is post-processed.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Rentetor.MetalSlug.TacticMap.SpecialActionExtensions;
using static Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class GlintSwapEffect : SpecialActionEffect, IPathEffect, IAttackEffect
    {
        // --- Nested types ---

        [System.Serializable]
        private struct STargetFX
        {
            public FxSortHandle fx;
            /// <summary>
            /// framesBeforeTargetFade is the number of frames between starting the effect and
            /// starting the character's fade, and targetFadeDuration is the length of that fade as
            /// passed to Show.
            /// </summary>
            public int framesBeforeTargetFade;
            public float targetFadeDuration;
            public AudioEvent sfx;
        }


        // --- Fields ---

        [SerializeField] private int _firstTargetIndex = 0;

        [SerializeField] private int _secondTargetIndex = 1;

        /// <summary>
        /// When this is null, Run neither registers the moves with AddMove nor post-processes them.
        /// </summary>
        [SerializeField] private PathPostProcess _pathPostProcess = null;

        [SerializeField] private PathContextReference _pathPreview = null;

        [SerializeField] private string _afterimageAnim = "glint";

        /// <summary>
        /// Copied into NoHitAnim on every attack that GetAttack builds, for both the preview and
        /// the real attack.
        /// </summary>
        [SerializeField] private bool _skipHitAnim = true;


        [Header("FX")]
        [SerializeField] private STargetFX _disappear;
        [SerializeField] private STargetFX _reappear;

        
        [Header("Anims")]
        [SerializeField] private CharacterSheet _afterImage = null;
        

        [SerializeField] private AudioPlayer _audioPlayer;


        [SerializeField] private AttackFactory _attackFactory = null;
        [SerializeField] private AttackManager _attackManager = null;
        [SerializeField] private AttackPostProcess _attackPostProcess = null;

        private List<SimulatePathScope> _simulations;
        /// <summary>
        /// Created lazily with room for the two swapped characters. It is filled by PreviewPaths
        /// and emptied at the end of each UpdateEffect, so between calls it should be empty.
        /// </summary>
        private List<SimulatePathScope> Simulations => _simulations ??= new(2);


        // --- SpecialActionEffect ---

        public override void CleanBeforeUpdate(SAContext context)
        {
            base.CleanBeforeUpdate(context);
        }

        public override void UpdateEffect(SAContext context)
        {
            // UpdateEffectAttack runs while the simulations from PreviewPaths are still held; they
            // are cleared and freed only after it has run.
            PreviewPaths(context, out var attackTarget);
            UpdateEffectAttack(context, attackTarget);

            foreach (var simulation in Simulations)
            {
                _pathPreview.Clear(simulation.Unit);
            }

            Simulations.FreeAndClear();
        }

        public override IEnumerator Clean(SAContext context)
        {
            return default;
        }

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override IEnumerator Run(SAContext context)
        {
            GetTargets(context, 
                out var firstNode, out var firstCharacter, 
                out var secondNode, out var secondCharacter);

            // If only one node is occupied the swap still happens: SendToNode returns at once for
            // the missing character, and the other one moves onto the empty node.
            if (firstCharacter.IsNull() && secondCharacter.IsNull())
            {
                yield break;
            }

            // The first character's teleport runs as a separate coroutine so that both disappear
            // and reappear effects play together. It is awaited before the attack so that both
            // characters have landed.
            WaitForRentetorCoroutine sendFirstCharacter = CoroutineHelper.StartCoroutine(SendToNode(context, firstCharacter, secondNode, 0));
            
            yield return SendToNode(context, secondCharacter, firstNode, 1);

            yield return sendFirstCharacter;

            // secondCharacter now stands on firstNode, so the attack targets the first node. The
            // character sent to the second node is never attacked.
            if (secondCharacter.IsNotNull() && secondCharacter.IsEnemy())
            {
                using (var attack = GetAttack(context, secondCharacter.CurrentNode))
                {
                    yield return _attackManager.SafeAttack(attack);
                    yield return _attackPostProcess.SafePostProcess(attack);
                }
            }

            if (_pathPostProcess.IsNull())
                yield break;

            // TryPostProcess skips characters that are missing or dead, so an enemy killed by the
            // attack above is not post-processed.
            yield return TryPostProcess(context, firstCharacter, firstNode, secondNode);
            yield return TryPostProcess(context, secondCharacter, secondNode, firstNode);


        }


        // --- Path preview ---

        private void PreviewPaths(SAContext context, out CharacterInstance attackTarget)
        {
            attackTarget = null;

            GetTargets(context,
                out var firstNode, out var firstCharacter, 
                out var secondNode, out var secondCharacter);

            // The preview is skipped when either node is missing, when both are the same node,
            // when the second node is not a valid target, or when both nodes are empty (&& binds
            // tighter than ||).
            if (firstNode == null || secondNode == null || firstNode == secondNode || !context.validTargets.Contains(secondNode) || firstCharacter.IsNull() && secondCharacter.IsNull())
                return;

            using (PoolableList<PathContext>.Pool(out var paths))
            {
                if (firstCharacter.IsNotNull())
                {
                    var pathContext = PoolPath(context.tacticMap, firstCharacter, firstNode, secondNode);
                    paths.Add(pathContext);

                    var simul = SimulatePathScope.Pool(pathContext);
                    Simulations.Add(simul);
                }

                if (secondCharacter.IsNotNull())
                {
                    var pathContext = PoolPath(context.tacticMap, secondCharacter, secondNode, firstNode);
                    paths.Add(pathContext);

                    var simul = SimulatePathScope.Pool(pathContext);
                    Simulations.Add(simul);

                    if (secondCharacter.IsEnemy())
                    {
                        attackTarget = secondCharacter;
                    }
                }

                context.PreviewPaths(paths);

                // The path contexts are freed right after being handed to context.PreviewPaths.
                paths.FreeAndClear();
            }
        }

        private void GetTargets(SAContext context, 
            out Node firstNode, out CharacterInstance firstUnit,
            out Node secondNode, out CharacterInstance secondUnit)
        {
            firstNode = context.GetQueuedTarget(_firstTargetIndex);
            // With the default indices 0 and 1, the two queued targets are the two nodes to swap.
            // Only the second node has a fallback, so before the first target is queued firstNode
            // is null and nothing is previewed.
            secondNode = context.GetQueuedTarget(_secondTargetIndex);
            if(!context.hasBeenRun && secondNode == null)
            {
                secondNode = context.targetNode;
            }

            context.tacticMap.TryFindCharacterOnNode(firstNode, out firstUnit);
            context.tacticMap.TryFindCharacterOnNode(secondNode, out secondUnit);
        }


        // --- Private methods ---

        private IEnumerator SendToNode(SAContext context, CharacterInstance unit, Node target, int index)
        {
            if (unit.IsNull())
                yield break;
            // The move is registered only when a post-process exists, which matches the
            // post-process step at the end of Run.
            if(_pathPostProcess.IsNotNull())
            {
                context.AddMove(unit, target);
            }

            // FX places its effect at target.CurrentNode, so calling SetNode between the two FX
            // calls plays the disappear effect at the old node and the reappear effect at the
            // destination.
            yield return FX(context, unit, true);
            unit.SetNode(target);
            yield return FX(context, unit, false);
        }

        private IEnumerator FX(SAContext context, CharacterInstance target, bool disappear)
        {
            var fx = disappear ? _disappear : _reappear;

            // The afterimage animation is only started on disappear and only for the _afterImage
            // sheet. It is started without being awaited.
            if(disappear && target.Sheet == _afterImage)
            {
                target.PlayAnim(_afterimageAnim, EDirection.ANY).Start();
            }

            _audioPlayer.SafePlay(fx.sfx, target);

            // The effect runs in parallel; after framesBeforeTargetFade frames the character fades
            // out (Show false) or in (Show true), and the coroutine then waits for the effect to
            // finish.
            var playFx = fx.fx.Play(context.tacticMap, target, target.CurrentNode, false).StartCoroutine();
            
            yield return Tick.WaitForFrames(fx.framesBeforeTargetFade);
            
            yield return target.Show(fx.targetFadeDuration, !disappear);
            
            yield return playFx;
        }

        private IEnumerator TryPostProcess(SAContext context, CharacterInstance unit, Node from, Node to)
        {
            if(unit.IsNotNull() && unit.Alive)
            {
                // The path is disposed at the end of the using block, after its post-process has
                // finished.
                using(var path = PoolPath(context.tacticMap, unit, from, to))
                {
                    context.AddMove(path);
                    yield return _pathPostProcess.SafePostProcess(path);
                }
            }
        }

        /// <summary>
        /// Builds a straight two-node path from from to target with no pathfinding. The caller owns
        /// the pooled PathContext and must free or dispose it.
        /// </summary>
        private PathContext PoolPath(TacticMapGraph graph, CharacterInstance unit, Node from, Node target)
        {
            var path = StaticPooler<PathContext>.Get();

            path.path.Nodes.Add(from);
            path.path.Nodes.Add(target);

            path.SetOwner(unit);
            path.SetGraph(graph);

            return path;
        }

        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            // Reports the characters on both target nodes, skipping nulls and duplicates, using
            // the same node fallback as the preview.
            GetTargets(context, out var _, out var firstCharacter, out var _, out var secondCharacter);

            targets.AddNotNullNoDuplicate(firstCharacter);
            targets.AddNotNullNoDuplicate(secondCharacter);
        }

        private void UpdateEffectAttack(SAContext context, CharacterInstance attackTarget)
        {
            if (attackTarget.IsNull())
                return;

            var attackTargetNode = attackTarget.CurrentNode;
            // The preview attack is disposed as soon as it has been shown.
            using (var attack = GetAttack(context, attackTargetNode))
            {
                context.ShowAttack(attackTargetNode, attack);
            }
        }

        private AttackContext GetAttack(SAContext context, Node target)
        {
            var user = context.user;
            // The attack always starts from the user's node, not from either swapped node. It is
            // marked real and its cost is set to zero.
            var origin = user.CurrentNode;
            var attack = CreateAttack(context, origin, target);

            attack.SetIsDummy(false);
            attack.NoHitAnim = _skipHitAnim;
            attack.SetCost(0);

            return attack;
        }

        private AttackContext CreateAttack(SAContext context, Node origin, Node target)
        {
            return context.CreateAttack(origin, target, _attackFactory);
        }
    }
}
