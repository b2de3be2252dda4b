/*
 * Turns an ally's selection into a perpetual-action attack. GetTarget yields a node only if the
 * user has _perpetualAction and the chosen node holds another member of the player party.
 * SynchronizationHelper then resolves the node that is actually attacked within _range.
 * CreateAttack builds a single-node attack on the entity at that node and records the ally as the
 * trigger. UpdateEffect gives the ally a preview status while status transactions are locked, and
 * CleanBeforeUpdate removes that status and unlocks.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "PerpetualActionEffect", menuName = "MetalSlug/SpecialActions/Effects/PerpetualActionEffect")]
    internal class PerpetualActionEffect : AttackEffect
    {
        [Space(10)]
        [Header("Perpetual Action")]
        [SerializeField]
        private Ability _perpetualAction;
        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private RangeComputer _range;
        [SerializeField]
        private Status _previewStatus;
        [SerializeField]
        private UnitsTrackedData _unitsData;

        private bool AddedStatus
        {
            get;
            set;
        }

        private CharacterInstance PreviewAttacker
        {
            get;
            set;
        }

        protected override Node GetTarget(SAContext context)
        {
            // Without the perpetual action ability there is no target at all.
            if (!context.user.HasAbility(_perpetualAction))
            {
                return null;
            }

            Node targetNode = base.GetTarget(context);
            // Three cases are rejected: no character on the node, the user itself, or a character
            // outside the player party.
            if (!context.tacticMap.TryFindCharacterOnNode(targetNode, out CharacterInstance instance) || instance == context.user || !_playerParty.Instances.Contains(instance))
            {
                return null;
            }

            // targetNode goes in as the ally's node and may be replaced by the helper. If the
            // helper fails, the effect has no target.
            if (!SynchronizationHelper.TryGetPerpetualActionTarget(context.tacticMap, instance, _range, ref targetNode))
            {
                targetNode = null;
            }

            return targetNode;
        }

        protected override AttackContext CreateAttack(SAContext context, Node origin, Node target)
        {
            // The base target is fetched again to find the ally who triggered the action. It is
            // kept apart from the target parameter, which is the resolved attack node.
            Node targetNode = base.GetTarget(context);
            context.tacticMap.TryFindCharacterOnNode(targetNode, out CharacterInstance instance);

            // The attack is built from whatever entity stands on the resolved node.
            context.tacticMap.TryGetEntityOnNode(target, out IEntity entity);
            AttackContext attack = entity.GetAttackOnEntity(context.tacticMap);
            attack.SetAttacker(context.user);
            attack.IsSpecialAction = true;
            attack.SetIsDummy(false, false);
            attack.PerpetualAction = new SPerpetualAction()
            {
                triggered = instance
            };
            // Both the AoE and the range hold only the target node, so the attack covers exactly
            // that node.
            attack.AoeContext.Nodes.Add(target);
            attack.RangeContext.Nodes.Add(target);
            // For a boss, the module on that node is targeted together with the node. A character
            // is added directly, and any other entity gets no target.
            if (entity is BossInstance boss)
            {
                BossModuleInstance module = boss.GetModuleOnNode(context.tacticMap, target);
                attack.TargetsContext.Add(module, target);
            }
            else if (entity is CharacterInstance character)
            {
                attack.TargetsContext.Add(character);
            }

            return attack;
        }

        public override void UpdateEffect(SAContext context)
        {
            // Both are reset first so a preview from an earlier update is not counted again.
            AddedStatus = false;
            PreviewAttacker = null;

            Node targetNode = base.GetTarget(context);
            context.tacticMap.TryFindCharacterOnNode(targetNode, out CharacterInstance targetCharacter);
            // The status is added only if the ally does not already have it. As a result,
            // CleanBeforeUpdate never removes a status the ally held beforehand.
            if (_previewStatus.IsNotNull() && targetCharacter.IsNotNull() && !targetCharacter.HasStatus(_previewStatus))
            {
                // The lock is taken before the add, so the preview status is not a real
                // transaction. It is added before base.UpdateEffect so the base update sees it.
                _unitsData.LockStatusTransactions(true);
                targetCharacter.AddStatus(_previewStatus, true);
                AddedStatus = true;
                PreviewAttacker = targetCharacter;
            }

            base.UpdateEffect(context);
        }

        public override void CleanBeforeUpdate(SAContext context)
        {
            base.CleanBeforeUpdate(context);

            if (AddedStatus)
            {
                if (PreviewAttacker.IsNotNull())
                {
                    PreviewAttacker.AddStatus(_previewStatus, false);
                }

                // The unlock is tied to AddedStatus so every lock is paired with one unlock; it
                // comes after the removal, so the removal is no real transaction either.
                _unitsData.LockStatusTransactions(false);
            }

            // Both are cleared whether or not a preview was added, leaving a clean state for the
            // next UpdateEffect.
            AddedStatus = false;
            PreviewAttacker = null;
        }
    }
}
