/*
 * Wraps the base attack in a three-phase overkill animation and, when the attack empties the
 * target node, adds follow-up effects. UpdateEffect records whether the target node holds a
 * potential target. Run plays the start animation, then runs the attack animation alongside the
 * base attack, then calls TrySpawn. TrySpawn checks the node again; if a target was there before
 * and is gone now, it sets KilledTarget, spawns an after-image and runs the optional solid-light
 * and moondrop statuses. Clean undoes moondrop only when KilledTarget was set, and Prepare and
 * CleanPrepare reset the flags.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.Audio;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverkillEffect", menuName = "MetalSlug/SpecialActions/Effects/OverkillEffect")]
    internal class OverkillEffect : AttackEffect
    {
        [SerializeField]
        private int _framesBeforeAttack;
        [SerializeField]
        private AfterImagePathPostProcessor _afterImagePathPostProcessor;
        [SerializeField]
        private ApplyStatus _applyMoondrop;
        [SerializeField]
        private ApplyStatus _applySolidLight;
        [SerializeField]
        private AudioPlayer _audioPlayer;
        [SerializeField]
        private AudioEvent _startSfx;
        [SerializeField]
        private AudioEvent _attackSfx;
        [SerializeField]
        private AudioEvent _stopSfx;
        [SerializeField]
        private string _startAnim = "overkillStart";
        [SerializeField]
        private string _attackAnim = "overkillAttack";
        [SerializeField]
        private int _framesBeforeStop = 3;
        [SerializeField]
        private string _stopAnim = "overkillStop";

        private bool HasTargetBeforeExec
        {
            get;
            set;
        }

        private bool KilledTarget
        {
            get;
            set;
        }

        private DummyCharacterInstance Dummy
        {
            get;
            set;
        }

        private WeaponInstance Weapon
        {
            get;
            set;
        }

        public override IEnumerator Prepare(SAContext context)
        {
            yield return base.Prepare(context);

            HasTargetBeforeExec = false;
            KilledTarget = false;
        }

        public override void UpdateEffect(SAContext context)
        {
            base.UpdateEffect(context);

            // This is re-evaluated on every update, so it follows the latest target node. TrySpawn
            // compares it with a fresh check made after the attack.
            HasTargetBeforeExec = context.tacticMap.HasPotentialTarget(context.targetNode);
        }

        public override IEnumerator Run(SAContext context)
        {
            // Both animation phases mirror this direction through GetOverkillDirection. The final
            // idle uses it unmirrored.
            EDirection direction = context.user.CurrentNode.DirectionToNotAligned(context.targetNode);

            yield return StartAnim(context, direction);

            // AttackAnim is started as its own coroutine so it plays while base.Run applies the
            // attack. Waiting on it afterwards makes TrySpawn start only once both the attack and
            // the animation have finished.
            WaitForRentetorCoroutine attackAnim = CoroutineHelper.StartCoroutine(AttackAnim(context, direction));
            yield return base.Run(context);
            yield return attackAnim;

            yield return TrySpawn(context);
        }

        public override IEnumerator Clean(SAContext context)
        {
            yield return base.Clean(context);

            // Moondrop is only run from TrySpawn after a kill, so it is only cleaned in that case.
            if (KilledTarget && _applyMoondrop.IsNotNull())
            {
                yield return _applyMoondrop.Clean(context);
            }
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            yield return base.CleanPrepare(context);

            HasTargetBeforeExec = false;
        }

        private IEnumerator StartAnim(SAContext context, EDirection direction)
        {
            CharacterInstance user = context.user;
            user.ShowShadow(false, true);

            EDirection startDirection = GetOverkillDirection(direction);

            _audioPlayer.SafePlay(_startSfx, user.transform);
            yield return user.PlayAnim(_startAnim, startDirection, showShadow: true);
            yield return user.Show(0, false);
            // This pause of _framesBeforeAttack frames comes after Show(0, false) and before
            // AttackAnim moves the user onto the target node.
            yield return Tick.WaitForFrames(_framesBeforeAttack);
        }

        private IEnumerator AttackAnim(SAContext context, EDirection direction)
        {
            CharacterInstance user = context.user;
            // Moved onto the target node only visually; CurrentNode is unchanged, which the snap back
            // below relies on.
            user.SetPosition(context.targetNode.ElevatedPosition);
            yield return user.Show(0, true);

            EDirection attackDirection = GetOverkillDirection(direction);
            _audioPlayer.SafePlay(_attackSfx, user.transform);
            yield return user.PlayAnim(_attackAnim, attackDirection);
            yield return user.Show(0, false);
            user.SetPosition(user.CurrentNode.ElevatedPosition);

            // There is a gap of _framesBeforeStop frames between hiding at the target and showing
            // again at the user's own node for the stop animation.
            yield return Tick.WaitForFrames(_framesBeforeStop);

            yield return user.Show(0f, true);
            _audioPlayer.SafePlay(_stopSfx, user.transform);
            yield return user.PlayAnim(_stopAnim, attackDirection);
            // The idle uses the unmirrored direction, unlike the start, attack and stop
            // animations.
            user.PlayIdle(direction);
        }

        /// <summary>
        /// Swaps only the horizontal directions: Right becomes Left and Left becomes Right. Any
        /// other value is returned unchanged.
        /// </summary>
        public static EDirection GetOverkillDirection(EDirection direction) => direction switch
        {
            EDirection.Right => EDirection.Left,
            EDirection.Left => EDirection.Right,
            _ => direction
        };

        private IEnumerator TrySpawn(SAContext context)
        {
            Node targetNode = context.targetNode;
            bool hasPotentialTarget = context.tacticMap.HasPotentialTarget(targetNode);
            // A kill means there was a potential target before the attack and there is none after
            // it. If the node was already empty before the attack, nothing spawns.
            if (HasTargetBeforeExec && !hasPotentialTarget)
            {
                KilledTarget = true;
                // The direction is recomputed because Run does not store its own copy.
                EDirection direction = context.user.CurrentNode.DirectionToNotAligned(targetNode);
                yield return _afterImagePathPostProcessor.Spawn(context.user, context.tacticMap, targetNode, direction);

                // Solid light runs before moondrop. Each is skipped when not assigned.
                if (_applySolidLight.IsNotNull())
                {
                    yield return _applySolidLight.Run(context);
                }

                if (_applyMoondrop.IsNotNull())
                {
                    yield return _applyMoondrop.Run(context);
                }
            }
        }
    }
}
