using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    /// <summary>
    /// An attack from the user (GetOrigin) to the action's target (GetTarget). The preview builds
    /// the attack and shows it; Run builds it again, then BeforeRun, the pre process, the attack
    /// manager, the attack post process and the custom post process, in that order. No target, no
    /// attack. Subclasses hook into each step.
    /// </summary>
    [CreateAssetMenu(fileName = "AttackEffect", menuName = "MetalSlug/SpecialActions/Effects/AttackEffect")]
    public class AttackEffect : SpecialActionEffect, IAttackEffect
    {
        [Header("Attack")]
        [SerializeField] private string _description;
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _attackPostProcess;

        public override EffectDescription GetDescription() => new EffectDescription(_description);

        public override void CleanBeforeUpdate(SAContext context) => context.ClearView();

        public override void UpdateEffect(SAContext context)
        {
            var origin = GetOrigin(context);
            var target = GetTarget(context);
            if (origin == null || target == null) return;

            PrepareAttack(context, origin, target);
            using (var attack = CreateAttack(context, origin, target))
            {
                // The preview reads the damage as the run does.
                if (_attackManager != null) _attackManager.SetDamage(attack);
                Preview(context, target, attack);
            }
        }

        public override IEnumerator Run(SAContext context)
        {
            var origin = GetOrigin(context);
            var target = GetTarget(context);
            if (origin == null || target == null) yield break;

            PrepareAttack(context, origin, target);
            using (var attack = CreateAttack(context, origin, target))
            {
                yield return BeforeRun(context);
                yield return CustomPreProcessAttack(context, attack);
                yield return _attackManager.SafeAttack(attack);
                yield return _attackPostProcess.SafePostProcess(attack);
                yield return CustomPostProcessAttack(context, attack);
            }
        }

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

        public override IEnumerator CleanPrepare(SAContext context)
        {
            context.ClearView();
            return base.CleanPrepare(context);
        }

        /// <summary>The tile the attack leaves from: the user's, where it is simulated during a preview.</summary>
        protected virtual Node GetOrigin(SAContext context) => context.user.CurrentNode;

        protected virtual Node GetTarget(SAContext context) => context.targetNode;

        /// <summary>Runs before the attack is built, in the preview and in Run.</summary>
        protected virtual void PrepareAttack(SAContext context, Node origin, Node target) { }

        /// <summary>A real special-action attack, built by the factory.</summary>
        protected virtual AttackContext CreateAttack(SAContext context, Node origin, Node target)
        {
            var attack = context.CreateAttack(origin, target, _attackFactory);
            attack.SetIsDummy(false);
            return attack;
        }

        protected virtual void Preview(SAContext context, Node target, AttackContext attack) => context.ShowAttack(target, attack);

        protected virtual IEnumerator BeforeRun(SAContext context) => CoroutineHelper.NoWait;

        protected virtual IEnumerator CustomPreProcessAttack(SAContext context, AttackContext attack) => CoroutineHelper.NoWait;

        protected virtual IEnumerator CustomPostProcessAttack(SAContext context, AttackContext attack) => CoroutineHelper.NoWait;
    }
}
