/*
 * Runs a ride along a path computed by _targetCondition.FillNodes, attacking each target node on
 * the way with a temporary override weapon. Prepare creates or reuses that weapon and equips it,
 * remembering the previous one. CleanPrepare restores the previous weapon, and Clean only removes
 * the override. UpdateEffect previews the path and a merged attack. Run moves the user while
 * PerformAttacks waits for each target node to be reached, then waits for all attack routines
 * before post-processing and the optional bonus effects. The weapon instance and the previous
 * weapon are stored on this object and carried from one call to the next.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Weapons;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "WildRideEffect", menuName = "MetalSlug/SpecialActions/Effects/WildRideEffect")]
    internal class WildRideEffect : SpecialActionEffect, IAttackEffect, IPathEffect
    {
        /// <summary>
        /// Instantiated once by InitWeapon and reused on later Prepares while it is not null.
        /// </summary>
        private WeaponInstance Instance { get; set; }
        /// <summary>
        /// Captured in Prepare before the override so that CleanPrepare can re-equip it.
        /// </summary>
        private WeaponInstance UserPreviousWeapon { get; set; }

        [Header("Weapon")]
        [SerializeField] private WeaponSheet _weapon;
        [SerializeField] private EquipWeapon _equipWeapon;
        [SerializeField] private AssetReferenceGameObject _weaponPrefabRef;

        [Header("Attack")]
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private TacticMap.Attack.AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        /// <summary>
        /// World distance under which the user counts as having reached a target node.
        /// WaitForReachNode also gives up after 2 seconds.
        /// </summary>
        [SerializeField] private float _distanceThreshold = 0.15f;

        [Header("Surge")]
        [SerializeField] private bool _surgeBonusOnHit = true;
        [SerializeField] private string _surgeFeedback = string.Empty;
        /// <summary>
        /// Added once per attack that still hits at least one target after removing already-hit
        /// targets.
        /// </summary>
        [SerializeField] private int _surgeBonusPerTarget = 1;

        [Header("Path")]
        [SerializeField] private PathPostProcess _pathPostProcess;
        [SerializeField] private string _startAnim = "wildRideStart";
        [SerializeField] private string _loopAnim = "wildRideLoop";
        [SerializeField] private string _endAnim = "wildRideEnd";
        [SerializeField] private float _speedModifier = 2f;
        [SerializeField] private WildRideCanReachTargetCondition _targetCondition;

        [Header("Description")]
        [SerializeField, ContextualizedText] private string _description = string.Empty;

        [SerializeField] private ApplyAdrenaline _applyAdrenaline;

        [Header("Anims and Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _startSFX;
        [SerializeField] private AudioEvent _endSFX;

        [Header("Targets count bonus")]
        [SerializeField] private int _minimumUnitsHitForBonus = 3;
        [SerializeField] private bool _requiresKillsForBonus;
        [SerializeField] private List<SpecialActionEffect> _bonusEffects;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription(_description);
        }

        /// <summary>
        /// The previous weapon is read before OverrideWeapon, so it is the user's own weapon and
        /// not the override.
        /// </summary>
        public override IEnumerator Prepare(SAContext context)
        {
            InitWeapon();
            UserPreviousWeapon = context.user.EquippedWeapon;
            _equipWeapon.OverrideWeapon(context.user, Instance, false);
            return base.Prepare(context);
        }

        /// <summary>
        /// Preview only. For each target node, the user is simulated one step past that node in the
        /// ride direction, so the attack is built from there. Attacks are deduplicated by
        /// TryCreateAttack, merged, and shown at the last path node. The user's real node is
        /// restored afterwards.
        /// </summary>
        public override void UpdateEffect(SAContext context)
        {
            List<Node> path;
            List<Node> nodesWithTargets;
            PathContext pc;
            using (PoolableList<Node>.Pool(out path))
            using (PoolableList<Node>.Pool(out nodesWithTargets))
            using (pc = PoolPath(context, path, nodesWithTargets, out bool result))
            {
                // If no path can be found, nothing is previewed, and the pooled lists and path
                // context are still released by the using blocks.
                if (result == false) return;
                context.PreviewPath(pc);

                List<AttackContext> attacks;
                using (PoolableList<AttackContext>.Pool(out attacks))
                {
                    bool hasNext = path.Count > 1;
                    Node userNode = context.user.CurrentNode;
                    // A path of one node gives no direction, so no simulation happens and attacks
                    // use the user's current node.
                    EDirection direction = hasNext ? path[1].DirectionFrom(path[0]) : EDirection.none;
                    foreach (Node node in nodesWithTargets)
                    {
                        if (hasNext)
                        {
                            Node next = context.tacticMap.Neighbour(node, direction);
                            context.user.SimulateNode(next);
                        }

                        TryCreateAttack(context, _attackFactory, node, attacks, out _);
                    }

                    if (attacks.Count > 0)
                    {
                        using AttackContext merge = attacks.PoolMerge();
                        context.ShowAttack(path.Last(), merge);
                    }

                    // Restores the real node so the simulated positions do not outlast the
                    // preview.
                    context.user.SimulateNode(userNode);
                    attacks.FreeAndClear();
                }
            }
        }

        public override IEnumerator Run(SAContext context)
        {
            List<Node> path;
            List<Node> nodesWithTargets;
            List<AttackContext> attacks;
            List<WaitForRentetorCoroutine> routines;
            using (PoolableList<Node>.Pool(out path))
            using (PoolableList<Node>.Pool(out nodesWithTargets))
            using (PoolableList<AttackContext>.Pool(out attacks))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out routines))
            using (PathContext pc = PoolPath(context, path, nodesWithTargets, out bool result))
            {
                if (result == false)
                {
                    Debug.LogError("WildRideEffect could not be run!", this);
                    yield break;
                }

                context.AddMove(pc);

                // Needs at least two path nodes, which PoolPath already assumes whenever result is
                // true.
                EDirection direction = path[0].DirectionTo(path[1]);

                CharacterInstanceView userView = context.user.View;
                _audioPlayer.SafePlay(_startSFX);
                yield return userView.PlayAnimRoutine(_startAnim, direction);
                userView.PlayLoop(_loopAnim, direction);
                // The walk runs as its own coroutine so PerformAttacks can poll the user's
                // position while it moves.
                WaitForRentetorCoroutine walk = CoroutineHelper.StartCoroutine(context.user.SetPath(pc));
                yield return PerformAttacks(context, nodesWithTargets, routines, attacks);

                yield return walk;
                _audioPlayer.SafePlay(_endSFX);
                yield return userView.PlayAnimRoutine(_endAnim, direction, forceLoop: false);
                userView.ResetDirection(direction);
                // Attack and surge routines started during the ride are awaited here, so
                // post-processing and the bonus count run after all of them finish.
                yield return CoroutineHelper.WaitForRoutines(routines);
                yield return PostProcess(context, pc, attacks);
            }
        }

        /// <summary>
        /// Only removes the override. Unlike CleanPrepare, it does not re-equip the previous
        /// weapon.
        /// </summary>
        public override IEnumerator Clean(SAContext context)
        {
            _equipWeapon.OverrideWeapon(context.user, null, false);
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            _equipWeapon.OverrideWeapon(context.user, null, false);
            _equipWeapon.Equip(context.user, UserPreviousWeapon);
            return base.CleanPrepare(context);
        }

        /// <summary>
        /// Always returns a pooled PathContext, even when FillNodes fails, so callers dispose it
        /// either way. On success the path covers all nodes as one line from index 0 to the last
        /// node, facing the first step, with animations ignored and the speed modifier applied.
        /// </summary>
        private PathContext PoolPath(SAContext context, List<Node> nodes, List<Node> nodesWithTargets, out bool result)
        {
            PathContext pc = StaticPooler<PathContext>.Get();
            result = _targetCondition.FillNodes(nodes, context, context.targetNode, nodesWithTargets);
            if (result)
            {
                pc.SetOwner(context.user);
                pc.SetGraph(context.tacticMap);
                pc.path.Nodes.AddRange(nodes);
                EDirection direction = nodes[0].DirectionTo(nodes[1]);
                pc.AddLine(0, nodes.Count - 1, direction);
                pc.SetIgnoreAnimations();
                pc.SetSpeedModifer(_speedModifier);
            }

            return pc;
        }

        /// <summary>
        /// The prefab load blocks on WaitForCompletion, and its handle is handed to the instance.
        /// Init runs on every call, reinitialising a reused instance with _weapon.
        /// </summary>
        private void InitWeapon()
        {
            if (Instance.SafeIsUnityNull())
            {
                AsyncOperationHandle<GameObject> operation = Addressables.InstantiateAsync(_weaponPrefabRef.RuntimeKey);
                operation.WaitForCompletion();
                Instance = operation.Result.GetComponent<WeaponInstance>();
                Instance.SetPrefabInstantiateOperation(operation);
            }

            Instance.Init(_weapon);
        }

        /// <summary>
        /// Polls once per frame until the user is within _distanceThreshold or 2 seconds of
        /// deltaTime have passed. Example: a user already 0.1 away with the default 0.15 returns
        /// without yielding.
        /// </summary>
        private IEnumerator WaitForReachNode(CharacterInstance user, Node node)
        {
            float timer = 0f;
            float distance = Vector3.Distance(user.transform.position, node.ElevatedPosition);
            while (distance > _distanceThreshold && timer < 2f)
            {
                yield return null;
                timer += Time.deltaTime;
                distance = Vector3.Distance(user.transform.position, node.ElevatedPosition);
            }

            Debug.Log($"<color=yellow>Wild Ride</color> {user.DisplayName} reached {node}!");
        }

        /// <summary>
        /// Consumes the node list from the front. Each attack and surge routine is started but not
        /// awaited here; they are collected in routines, and the created attacks are kept for
        /// PostProcess.
        /// </summary>
        private IEnumerator PerformAttacks(SAContext context, List<Node> nodes, List<WaitForRentetorCoroutine> routines,
                                           List<AttackContext> attacks)
        {
            while (nodes.Count > 0)
            {
                Node targetNode = nodes[0];
                yield return WaitForReachNode(context.user, targetNode);
                if (TryCreateAttack(context, _attackFactory, targetNode, attacks, out AttackContext ac))
                {
                    ac.SetIsDummy(false, false);
                    CoroutineHelper.StartAndAddRoutine(_attackManager.SafeAttack(ac), routines);
                    if (_surgeBonusOnHit) CoroutineHelper.StartAndAddRoutine(WinSurge(context), routines);
                }

                nodes.RemoveAt(0);
            }
        }

        /// <summary>
        /// Surge is added immediately. The feedback routine runs only when a feedback text is set.
        /// </summary>
        private IEnumerator WinSurge(SAContext context)
        {
            CharacterInstance user = context.user;
            _applyAdrenaline.AddSurge(user, _surgeBonusPerTarget);
            if (_surgeFeedback.IsNullOrEmpty() == false)
            {
                yield return CharacterFeedback.FeedbackAbility(_surgeFeedback, user, context.ability);
            }
        }

        /// <summary>
        /// Path post-processing runs first, then the merged attack when there is one, then the
        /// bonus check. The attacks are freed last because TriggerBonus still reads them.
        /// </summary>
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
                foreach (SpecialActionEffect effect in _bonusEffects)
                {
                    yield return effect.Run(context);
                }
            }

            attacks.FreeAndClear();
        }

        private bool HasBonus()
        {
            return _minimumUnitsHitForBonus > 0;
        }

        /// <summary>
        /// Example: minimum 3 with two attacks hitting 2 and 1 enemies or bosses gives 3, which
        /// triggers the bonus; with kills required, only kills are counted.
        /// </summary>
        private bool TriggerBonus(List<AttackContext> attacks)
        {
            if (HasBonus() == false) return false;
            int count = 0;
            foreach (AttackContext attack in attacks)
            {
                if (_requiresKillsForBonus)
                {
                    count += attack.CountEnemiesOrBossKilledRecursive();
                }
                else
                {
                    count += attack.CountEnemiesOrBossHitRecursive();
                }
            }

            return count >= _minimumUnitsHitForBonus;
        }

        /// <summary>
        /// Removes from the new attack every target already hit by an earlier attack in the list,
        /// so each target is hit once across the ride. Example: if earlier attacks hit A and the
        /// new one would hit A and B, it keeps only B and is added. If it would hit only A, it is
        /// returned to the pool and attack is set to null.
        /// </summary>
        public static bool TryCreateAttack(SAContext context, AttackFactory attackFactory, Node targetNode,
                                           List<AttackContext> attacks, out AttackContext attack)
        {
            attack = context.CreateAttack(targetNode, attackFactory);
            List<Target> hit;
            using (PoolableList<Target>.Pool(out hit))
            {
                foreach (AttackContext ac in attacks)
                {
                    ac.FillTargetsHit(hit);
                }

                foreach (Target target in hit)
                {
                    attack.RemoveTarget(target);
                }
            }

            if (attack.CountTargetsHit() > 0)
            {
                attacks.Add(attack);
                return true;
            }

            StaticPooler.Free(attack);
            attack = null;
            return false;
        }

        /// <summary>
        /// Reports the user as the moved character, added only when not null and not already in the
        /// list.
        /// </summary>
        public void FillMoved(SAContext context, List<CharacterInstance> targets)
        {
            targets.AddNotNullNoDuplicate(context.user);
        }
    }
}
