/*
 * Covers an area with nanites clouds and puts each alive enemy caught in it under a mind-control
 * status. Run collects the area nodes, then for each node records eligible enemies and either
 * reuses the cloud already there or spawns a new prop carrying one. New clouds are then revealed
 * and started looping, the status is applied with feedback, and every cloud in the area plays an
 * attack animation if the selected special action has an attack effect. Reveals and status
 * feedbacks each run in parallel and are awaited as a group.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    /// <summary>
    /// Exposes its area pattern to the UI through GetAoEPatron.
    /// </summary>
    internal class SpawnNanitesCloudEffect : SpecialActionEffect, IAoeProvider, IAoePatronProvider
    {
        /// <summary>
        /// Lifetime handed to each newly spawned cloud; reused clouds keep their own.
        /// </summary>
        [SerializeField] private int _durationInTurns = 1;
        [SerializeField] private TacticMapFactory _factory;
        [SerializeField] private PropModuleConfigTable _propFactory;
        [SerializeField] private Status _mindControl;
        [SerializeField] private string _feedback = "Mind Control";
        [SerializeField] private AoEPatron _aoe;
        /// <summary>
        /// Range that each new cloud's reveal delay is drawn from, so clouds in the same area do
        /// not all appear at once.
        /// </summary>
        [SerializeField] private Vector2Int _randomDelay = new Vector2Int(0, 5);
        public override EffectDescription GetDescription()
        {
            return new EffectDescription("Spawns a Nanites Cloud");
        }

        public override IEnumerator Run(SAContext context)
        {
            // All four working lists come from a pool and go back when these using blocks exit, so
            // none of them may be kept after Run.
            using (PoolableList<Node>.Pool(out var aoeNodes))
            {
                using (PoolableList<CharacterInstance>.Pool(out var targets))
                {
                    using (PoolableList<NanitesCloud>.Pool(out var allNanites))
                    {
                        using (PoolableList<NanitesCloud>.Pool(out var spawnedNanites))
                        {
                            FillAoe(context, aoeNodes);
                            foreach (var node in aoeNodes)
                                Spawn(context, node, targets, spawnedNanites, allNanites);
                        
                            // New clouds are revealed before anyone is mind-controlled. The attack
                            // animation is triggered last and is not awaited.
                            yield return Reveal(spawnedNanites);
                            yield return ApplyStatus(context.user, targets);
                            AttackAnim(context, allNanites);
                        }
                    }
                }
            }

        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        public void FillAoe(SAContext context, List<Node> aoe)
        {
            // Without an area pattern, or with an empty one, the area is just the target node.
            if (_aoe.IsNull() || _aoe.IsEmpty())
            {
                aoe.AddNotNullNoDuplicate(context.targetNode);
                return;
            }
            // The pattern is laid out with a fixed NE facing, whatever the user's position.
            context.tacticMap.FillAoeNodes(_aoe, context.targetNode, EDirection.NE, aoe);
        }

        public AoEPatron GetAoEPatron(SpecialActionUiContext context)
        {
            return _aoe;
        }


        private void Spawn(SAContext context, Node node, List<CharacterInstance> targets, List<NanitesCloud> spawned, List<NanitesCloud> all)
        {
            // Only alive enemies not already under the mind-control status become targets, and
            // each is recorded once even if several nodes lead to it.
            if (context.tacticMap.TryFindCharacterOnNode(node, out var character) && character.Alive && character.IsEnemy() && !character.HasStatus(_mindControl))
                targets.AddNotNullNoDuplicate(character);

            // A node that already holds a cloud gets no new one. The existing cloud joins the
            // attack list but is not revealed again.
            if (context.tacticMap.TryFindPropModule<NanitesCloud>(node, out var existingNanites))
            {
                all.AddNotNullNoDuplicate(existingNanites);
                return;
            }
            // A new prop is spawned on the node and turned into a cloud lasting the configured
            // number of turns. It goes into both lists, so it is revealed and also attacks.
            var prop = context.tacticMap.SpawnProp(_factory, node);
            NanitesCloud nanites = _propFactory.SpawnNanites(prop, _durationInTurns);
            spawned.Add(nanites);
            all.Add(nanites);
        }

        private IEnumerator ApplyStatus(CharacterInstance user, List<CharacterInstance> targets)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var statusFeedbacks))
            {
                foreach (var target in targets)
                {
                    // The status is added to each target right away, while the matching feedback
                    // popups run concurrently and are awaited together below.
                    target.AddStatus(user, _mindControl);
                    CoroutineHelper.StartAndAddRoutine(CharacterFeedback.FeedbackStatus(_feedback, target, _mindControl), statusFeedbacks);
                }

                yield return CoroutineHelper.WaitForRoutines(statusFeedbacks);
            }
        }

        private IEnumerator Reveal(List<NanitesCloud> spawned)
        {

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var reveals))
            {
                foreach (var nanites in spawned)
                {
                    // Each new cloud gets its own random delay drawn from the configured range.
                    int delay = RandomHelper.RandomRange(_randomDelay);
                    CoroutineHelper.StartAndAddRoutine(nanites.Instance.Reveal(delay), reveals);
                }

                yield return CoroutineHelper.WaitForRoutines(reveals);

                // Loops start only after every reveal has finished; they also start all at once
                // and are awaited as a group.
                foreach (var nanites in spawned)
                    CoroutineHelper.StartAndAddRoutine(nanites.Instance.StartLoop(), reveals);

                yield return CoroutineHelper.WaitForRoutines(reveals);
            }
        }

        private void AttackAnim(SAContext context, List<NanitesCloud> all)
        {
            // Clouds play the attack animation only when the selected special action carries an
            // attack effect.
            if (!context.selectedSpecialAction.HasAttackEffect())
                return;

            foreach (var nanites in all)
            {
                nanites.Instance.Attack();
            }
        }
    }
}
