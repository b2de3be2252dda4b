/*
 * An attack effect in which the user self-destructs, unless the predicted attack kills enough
 * other units, in which case the user survives and gains an adrenaline surge. Preview computes
 * TriggeredBonus from a predictive kill count. UpdateEffect and both attack hooks then read it, so
 * Preview must run before them. The pre-process plays either the death or the survive animation,
 * plays a sound and blocks for a few frames. The post-process either restores the user and grants
 * the surge, or kills the user.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Attacks;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{

[CreateAssetMenu(fileName = "SelfDestructAttackEffect", menuName = "MetalSlug/SpecialActions/Effects/SelfDestructAttackEffect")]
	class SelfDestructAttackEffect : AttackEffect
    {
        /// <summary>
        /// The count of units killed, with the user excluded, must reach this value for the bonus.
        /// </summary>
        [Header("Self Destruct"), Space(10)]
        [SerializeField] private int _minimumUnitsKilledForBonus = 2;
        [SerializeField] private int _bonusSurge = 3;
        [Header("Anims")]
        [SerializeField] private string _deathAnim = "selfDestruct";
        [SerializeField] private string _surviveAnim = "selfDestructOK";
        /// <summary>
        /// Frames the pre-process waits after starting the animation and sound before the attack
        /// goes on.
        /// </summary>
        [SerializeField] private int _blockingFrames = 9;

        [SerializeField] private ApplyAdrenaline _applyAdrenaline;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _sfx;
        [SerializeField] private AudioEvent _bonusSfx;
        
        private bool TriggeredBonus { get; set; }

        protected override void Preview(SAContext context, Node target, AttackContext attack)
        {
            base.Preview(context, target, attack);
            TriggeredBonus = TriggerBonus(attack);
        }

        public override void UpdateEffect(SAContext context)
        {
            base.UpdateEffect(context);
            // Without the bonus, the user's one-shot attack is also shown on its own tile, so the
            // preview includes the user.
            if (!TriggeredBonus)
            {
                using var attack = context.user.GetOneShotAttack(context.tacticMap);
                context.ShowAttack(context.user.CurrentNode, attack);
            }
        }

       
        protected override IEnumerator CustomPreProcessAttack(SAContext context, AttackContext attack)
        {
            if (!TriggeredBonus)
            {
                context.user.View.CancelLoop();
                // Started without waiting, so the animation plays alongside the blocking frames
                // that follow.
                context.user.PlayAnimThenHide(_deathAnim).Start();
            }
            else
            {
                context.user.PlayAnim(_surviveAnim).Start();
            }

            _audioPlayer.SafePlay(_sfx, context.Origin.ElevatedPosition);
            yield return Tick.WaitForFrames(_blockingFrames);
            if (!TriggeredBonus)
            {
                // The shadow is hidden only after the blocking frames, once the death animation is
                // under way.
                context.user.ShowShadow(false, true);
            }
        }
        
        protected override IEnumerator CustomPostProcessAttack(SAContext context, AttackContext attack)
        {
            if (TriggeredBonus)
            {
                context.user.PlayIdle();
                context.user.ShowShadow(true, true);
                _audioPlayer.SafePlay(_bonusSfx, context.Origin.ElevatedPosition);
                yield return _applyAdrenaline.AddSurgeFeedback(context.user, _bonusSurge, context.ability);
            }
            else
            {
                context.user.KillImmediate(true);
            }
        }

        private bool TriggerBonus(AttackContext attack)
        {
            // The pool is released when the method returns, so the list is valid only inside it.
            using var pool = attack.Predictive_PoolUnitsKilledRecursive(out List<CharacterInstance> list);
            // The attacker is removed so that its own death does not count. With a minimum of 2,
            // the list {attacker, A, B} leaves 2 and triggers the bonus, while {attacker, A}
            // leaves 1 and does not.
            list.Remove(attack.Attacker);
            return list.Count >= _minimumUnitsKilledForBonus;
        }
    }
}
