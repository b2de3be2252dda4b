/*
 * Moves the user along nodes chosen by BusterWrathReachTargetCondition and then attacks the attack
 * target found with them, optionally swapping in a dedicated weapon for the action. Prepare equips
 * that weapon and remembers the previous one. UpdateEffect rebuilds a pooled path on each update
 * to preview the move and the attack. Run moves the user, plays the loop and end animations,
 * attacks, and runs bonus effects when enough enemies are hit. Clean and CleanPrepare undo the
 * weapon override. The path built in Run is kept in a field until it is post-processed and
 * returned to the pool, either at the end of Run or in Clean.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Weapons;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "BusterWrathEffect", menuName = "MetalSlug/SpecialActions/Effects/BusterWrathEffect")]
    internal class BusterWrathEffect : SpecialActionEffect, IAttackEffect, IPathEffect
    {
        /// <summary>
        /// When false, no weapon is swapped, UpdateEffect only previews the path, and Run moves and
        /// animates without attacking or running bonus effects.
        /// </summary>
        [SerializeField]
        private bool _performAttack = true;

        [Header("Weapon")]
        [SerializeField]
        private WeaponSheet _weapon;

        [SerializeField]
        private EquipWeapon _equipWeapon;

        [SerializeField]
        private AssetReferenceGameObject _weaponPrefabRef;

        [Header("Attack")]
        [SerializeField]
        private AttackFactory _attackFactory;

        [SerializeField]
        private AttackManager _attackManager;

        [SerializeField]
        private AttackPostProcess _attackPostProcess;

        [SerializeField]
        private bool _playAttackAnim;

        [Header("Path")]
        [SerializeField]
        private PathPostProcess _pathPostProcess;

        /// <summary>
        /// Chooses where the path from Run is post-processed and freed: at the end of Run when
        /// false, or in Clean when true.
        /// </summary>
        [SerializeField]
        private bool _postProcessPathOnClean;

        /// <summary>
        /// When true, the move target is read from the context's target queue at _targetIndex
        /// instead of from context.targetNode.
        /// </summary>
        [SerializeField]
        private bool _useTargetsQueue;

        [SerializeField]
        private float _speedModifier = 2f;

        [Header("Targets")]
        [SerializeField]
        private bool _setupTargets;

        [SerializeField]
        private int _targetIndex = -1;

        [Header("Description")]
        [SerializeField, ContextualizedText]
        private string _description = string.Empty;

        [Header("Anims")]
        [SerializeField]
        private string _loopAnim = "Loop";

        [SerializeField]
        private string _endAnim = "End";

        /// <summary>
        /// Bonus effects run only when the attack hits, or kills if _requiresKillsForBonus is set,
        /// at least this many enemies or bosses; zero or less turns the bonus off.
        /// </summary>
        [Space(10), Header("Targets count bonus")]
        [SerializeField]
        private int _minimumUnitsHitForBonus = 3;

        [SerializeField]
        private bool _requiresKillsForBonus;

        [SerializeField]
        private List<SpecialActionEffect> _bonusEffects;

        /// <summary>
        /// Spawned once from _weaponPrefabRef and reused by later Prepare calls for as long as the
        /// object still exists.
        /// </summary>
        private WeaponInstance Instance { get; set; }
        private WeaponInstance UserPreviousWeapon { get; set; }
        private bool HasBonus => _minimumUnitsHitForBonus > 0;
        /// <summary>
        /// Path built by Run, held until PostProcessPath or CleanPath returns it to StaticPooler;
        /// it is freed immediately when Run fails or when no move is needed.
        /// </summary>
        private PathContext _path;

        private void OnDestroy()
        {
        }

        public override EffectDescription GetDescription() => new(_description);

        public override IEnumerator Prepare(SAContext context)
        {
            if (_performAttack)
            {
                InitWeapon();
                UserPreviousWeapon = context.user.EquippedWeapon;
                // The previous weapon is stored before the override so that CleanPrepare can equip
                // it again.
                _equipWeapon.OverrideWeapon(context.user, Instance);
            }

            return base.Prepare(context);
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
            if (_setupTargets)
            {
                // Because SetTargets runs only when a path is found, clearing here means a failed
                // build leaves no stale targets in the queue.
                context.ClearQueue();
            }
        }

        public override void UpdateEffect(SAContext context)
        {
            // The node list and the path are both pooled and released when UpdateEffect returns,
            // so nothing from the preview outlives the call.
            using var _ = PoolableList<Node>.Pool(out var nodes);
            using var path = PoolPath(context, nodes, out bool result, out Node attackTarget);
            if (!result)
            {
                return;
            }

            context.PreviewPath(path);
            if (!_performAttack)
            {
                return;
            }

            // Taken before the attack is created, so the preview attack is built while the user is
            // paired with the path's end node; both are released on return.
            using var __ = SimulateUnitNodeScope.Pool(context.user, path.Target);
            using var attack = _attackFactory.CreateAttack(context.tacticMap, context.user, context.user.CurrentNode, attackTarget);
            context.ShowAttack(attackTarget, attack);
        }

        public override IEnumerator Run(SAContext context)
        {
            using var _ = PoolableList<Node>.Pool(out var nodes);
            using var __ = PoolableList<WaitForRentetorCoroutine>.Pool(out var coroutines);
            // The path is not placed in a using block, because it has to outlive this step until
            // PostProcessPath or CleanPath frees it.
            _path = PoolPath(context, nodes, out bool result, out Node attackTarget);
            CharacterInstanceView userView = context.user.View;
            if (!result)
            {
                Debug.LogError($"{nameof(BusterWrathEffect)} could not be run!", this);
                // PoolPath takes a path from the pool even on failure, so it has to be freed here
                // as well.
                CleanPath();
                yield break;
            }

            EDirection startAttackDirection = context.user.CurrentNode.DirectionToNotAligned(_path.Target);
            LoopAnim(userView, startAttackDirection);
            // When the path ends on the user's own node there is no move: the path is freed now,
            // PostProcessPath later finds nothing to do, and the user turns toward the attack
            // target instead.
            if (_path.Target != context.user.CurrentNode)
            {
                context.AddMove(_path);
                yield return context.user.SetPath(_path);
            }
            else
            {
                CleanPath();
                startAttackDirection = context.user.CurrentNode.DirectionToNotAligned(attackTarget);
            }

            // The end animation starts at the same time as the attack and is awaited after it, so
            // this step lasts as long as the longer of the two.
            WaitForRentetorCoroutine endAnim = CoroutineHelper.StartCoroutine(PlayAnim(context.user, _endAnim, startAttackDirection, resetIdle: true));
            yield return PerformAttack(context, attackTarget);
            yield return endAnim;

            if (!_postProcessPathOnClean)
            {
                yield return PostProcessPath();
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            if (_performAttack)
            {
                // This only removes the override; UserPreviousWeapon is equipped again in
                // CleanPrepare.
                _equipWeapon.OverrideWeapon(context.user);
            }

            if (_postProcessPathOnClean)
            {
                yield return PostProcessPath();
            }
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            if (_performAttack)
            {
                _equipWeapon.OverrideWeapon(context.user);
                _equipWeapon.Equip(context.user, UserPreviousWeapon);
            }

            return base.CleanPrepare(context);
        }

        private PathContext PoolPath(SAContext context, List<Node> nodes, out bool result, out Node attackTarget)
        {
            // A path is taken even when FillNodes fails, so every caller owns it and must free it.
            var path = StaticPooler<PathContext>.Get();
            Node moveTarget = GetMoveTarget(context);
            result = BusterWrathReachTargetCondition.FillNodes(nodes, context, moveTarget, out EDirection pathDirection, out Node pathTarget, out attackTarget);
            if (result)
            {
                path.SetOwner(context.user);
                path.SetGraph(context.tacticMap);
                path.path.Nodes.AddRange(nodes);
                // A single line spans every node in one direction; for example, 4 nodes give a
                // line from index 0 to 3 along pathDirection.
                path.AddLine(0, nodes.Count - 1, pathDirection);
                path.SetSpeedModifer(_speedModifier);
                SetTargets(context, pathTarget, attackTarget);
            }

            // While a loop animation plays during the move, the path's own animations are switched
            // off, and this also happens for a failed path.
            if (!_loopAnim.IsNullOrEmpty())
            {
                path.SetIgnoreAnimations();
            }

            return path;
        }

        private void InitWeapon()
        {
            if (Instance.SafeIsUnityNull())
            {
                // Instantiation blocks on WaitForCompletion so that the weapon is ready before
                // Prepare equips it.
                var operation = _weaponPrefabRef.InstantiateAsync();
                operation.WaitForCompletion();
                Instance = operation.Result.GetComponent<WeaponInstance>();
                Instance.SetPrefabInstantiateOperation(operation);
            }

            // Init runs on every call, including when an existing instance is being reused.
            Instance.Init(_weapon);
        }

        private Node GetMoveTarget(SAContext context)
        {
            if (!_useTargetsQueue)
            {
                return context.targetNode;
            }

            // _targetIndex is passed through unchanged; what the default of -1 selects is decided
            // by GetQueuedTargetOrBase.
            return context.GetQueuedTargetOrBase(_targetIndex);
        }

        private IEnumerator PostProcessPath()
        {
            if (_path == null)
            {
                yield break;
            }

            yield return _pathPostProcess.SafePostProcess(_path);
            CleanPath();
        }

        private void CleanPath()
        {
            if (_path == null)
            {
                return;
            }

            StaticPooler.Free(_path);
            _path = null;
        }

        private void SetTargets(SAContext context, Node pathTarget, Node attackTarget)
        {
            if (!_setupTargets)
            {
                return;
            }

            // The path target is always enqueued before the attack target, so it takes the lower
            // queue position.
            context.ClearQueue();
            context.EnqueueTarget(pathTarget);
            context.EnqueueTarget(attackTarget);
        }

        private IEnumerator PlayAnim(CharacterInstance user, string anim, EDirection direction, bool resetIdle)
        {
            if (anim.IsNullOrEmpty())
            {
                yield break;
            }

            // The shadow stays hidden only while the animation plays.
            using (user.HideShadowScope(state: true))
            {
                yield return user.PlayAnim(anim, direction);
            }

            if (resetIdle)
            {
                // Leaves the view facing the direction of the animation once it ends.
                user.View.ResetDirection(direction);
            }
        }

        private void LoopAnim(CharacterInstanceView view, EDirection direction)
        {
            if (_loopAnim.IsNullOrEmpty())
            {
                return;
            }

            view.PlayLoop(_loopAnim, direction);
        }

        private IEnumerator PerformAttack(SAContext context, Node attackTarget)
        {
            if (!_performAttack)
            {
                yield break;
            }

            using AttackContext attack = context.CreateAttack(attackTarget, _attackFactory);
            attack.SetIsDummy(isDummy: false, _playAttackAnim);
            // The attack and its post-processing both finish before the bonus check, so the hit
            // and kill counts include their results.
            yield return _attackManager.SafeAttack(attack);
            yield return _attackPostProcess.SafePostProcess(attack);
            if (!TriggerBonus(attack))
            {
                yield break;
            }

            // Bonus effects run in list order, each one to completion, and all share the same
            // context.
            foreach (SpecialActionEffect effect in _bonusEffects)
            {
                yield return effect.Run(context);
            }
        }

        private bool TriggerBonus(AttackContext attack)
        {
            if (!HasBonus)
            {
                return false;
            }

            // With the default threshold of 3, an attack that hits 3 enemies triggers the bonus
            // and one that hits 2 does not; with _requiresKillsForBonus set, only kills are
            // counted.
            int hitCount = _requiresKillsForBonus ? attack.CountEnemiesOrBossKilledRecursive() : attack.CountEnemiesOrBossHitRecursive();
            return hitCount >= _minimumUnitsHitForBonus;
        }

        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            // Reports the user as a moved character, added at most once and never as null.
            targets.AddNotNullNoDuplicate(context.user);
        }
    }
}
