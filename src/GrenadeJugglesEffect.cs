/*
 * Throws up to two grenades: the first from the user's node to the first queued target, the second
 * from that target on to a second, different target. PoolAttacks builds these attacks;
 * UpdateEffect merges them into one preview shown at the last attack's pivot. Run prepares and
 * launches the first attack, then after a frame delay prepares and performs the second while the
 * first is still running. It then waits for the first, marks the merged attack as executed and
 * post-processes it.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Rentetor.MetalSlug.TacticMap.SpecialActionExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class GrenadeJugglesEffect : SpecialActionEffect, IAttackEffect
    {
        // --- Nested types ---

        [System.Serializable]
        private struct SAttack
        {
            public FxAnimationEffect fx;
            public PlayAnimationOnHitTargetEffect anim;
        }


        // --- Fields ---

        [SerializeField] private SAttack _attack1;
        [SerializeField] private SAttack _attack2;

        [SerializeField] private int _framesBeforeAttack2 = 10;


        [SerializeField] private AttackFactory _attackFactory = null;
        [SerializeField] private AttackManager _attackManager = null;
        [SerializeField] private AttackPostProcess _attackPostProcess = null;


        // --- SpecialActionEffect ---

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(string.Empty);
        }

        public override void UpdateEffect(SAContext context)
        {
            using (PoolAttacks(context, out var list))
            {
                // The merge is pooled before the empty check, so on an empty list both the merge
                // and the list are still disposed by the using blocks.
                using (var mergedAttack = list.PoolMerge())
                {
                    if (list.IsNullOrEmpty())
                        return;

                    // The pivot of the last attack is the second throw's target when there is one,
                    // or the first throw's target otherwise.
                    context.ShowAttack(list.Last()?.Pivot, mergedAttack);
                    list.FreeAndClear();
                }
            }
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
        }

        public override IEnumerator Run(SAContext context)
        {
            using (PoolAttacks(context, out var attacks))
            {
                using (var merge = attacks.PoolMerge())
                {
                    // With fewer than two distinct targets the list holds one attack and there is
                    // no second throw.
                    var attack1 = attacks[0];
                    // SafeGet returns null here when only one attack exists, which skips the
                    // second throw.
                    var attack2 = attacks.SafeGet(1);

                    yield return Prepare(context, attack1, _attack1);

                    // Perform for the first attack runs as its own coroutine so that the second
                    // throw can begin after _framesBeforeAttack2 frames, while the first is still
                    // playing.
                    WaitForRentetorCoroutine performAttack1 = CoroutineHelper.StartCoroutine(Perform(context, attack1, _attack1));

                    if (attack2 != null)
                    {
                        yield return _framesBeforeAttack2.WaitForFrames();

                        yield return Prepare(context, attack2, _attack2);
                        yield return Perform(context, attack2, _attack2);
                    }

                    yield return performAttack1;

                    // The merged attack is marked executed before it is post-processed.
                    merge.SetExecuted();
                    
                    yield return _attackPostProcess.SafePostProcess(merge);

                    attacks.FreeAndClear();
                }
            }
        }

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;


        // --- Private methods ---

        private PoolableList<AttackContext> PoolAttacks(SAContext context, out List<AttackContext> attacks)
        {
            var list = PoolableList<AttackContext>.Pool(out attacks);

            var firstFoward = context.GetQueuedTargetOrBase(0);
            var secondFoward = context.GetQueuedTargetOrBase(1);

            // Both attacks are real and cost nothing. AddNotNullNoDuplicate leaves out a null
            // attack or one already in the list.
            if (firstFoward != null)
            {
                var attack = _attackFactory.CreateSpecialActionAttack(context.tacticMap, context.user, context.user.CurrentNode, firstFoward);
                attack.SetIsDummy(false);
                attack.SetCost(0);

                attacks.AddNotNullNoDuplicate(attack);
            }

            // The second throw starts from the first target node, which chains the two grenades;
            // it is skipped when both targets are the same node.
            if(secondFoward != null && secondFoward != firstFoward)
            {
                var attack2 = _attackFactory.CreateSpecialActionAttack(context.tacticMap, context.user, firstFoward, secondFoward);
                attack2.SetIsDummy(false);
                attack2.SetCost(0);

                attacks.AddNotNullNoDuplicate(attack2);
            }

            return list;
        }

        private IEnumerator Prepare(SAContext context, AttackContext attack, SAttack sAttack)
        {
            // The hit-target animation runs before the effect animation, and each is awaited.
            // Perform later cleans up the same animation after the attack.
            yield return sAttack.anim.Run(context);
            yield return sAttack.fx.Run(context);
        }

        private IEnumerator Perform(SAContext context, AttackContext attack, SAttack sAttack)
        {
            yield return _attackManager.SafeAttack(attack);
            yield return sAttack.anim.Clean(context);
        }
    }
}
