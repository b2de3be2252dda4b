using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Builds attacks: from the attacker's tile towards the pivot, the area its patron (or, when
    /// set, the shared override tiles) covers around the pivot, and every living unit there that is
    /// not on the attacker's side, hit with the attacker's damage. The attacks it builds are dummies
    /// until their user makes them real.
    /// </summary>
    [CreateAssetMenu(fileName = "AttackFactory", menuName = "MetalSlug/TacticMap/Attack/AttackFactory")]
    public class AttackFactory : RentetorScriptableObject
    {
        [SerializeField] private Characteristic _damage;
        [SerializeField] private AoEPatron _aoe;
        /// <summary>Set, its pattern replaces _aoe (an effect overriding the action's area).</summary>
        [SerializeField] private AoEPatronReference _overrideAoe;
        [SerializeField] private AoeComputer _aoeComputer;
        [SerializeField] private NodeListValue _overrideAoeNodes;

        private readonly AttackContext _currentAttack = new AttackContext();

        /// <summary>The area of the last attack built, kept after that attack is disposed.</summary>
        public AttackContext CurrentAttack => _currentAttack;

        public AttackContext CreateAttack(TacticMapGraph tacticMap, CharacterInstance attacker, Node origin, Node target)
        {
            var attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(tacticMap, attacker, origin, target);
            attack.DamageCharacteristic = _damage;
            // An attack spends the ammo of the attacker's weapon unless its user makes it free.
            attack.SetCost(attacker.IsNotNull() && attacker.EquippedWeapon.IsNotNull() ? attacker.EquippedWeapon.AmmoPerAttack : 0);
            // An override set wins; without a patron of its own, the attack keeps the area of the attacker's weapon.
            if (_overrideAoe.IsNotNull() && _overrideAoe.HasValue) attack.AoePatron = _overrideAoe.Object;
            else if (_aoe.IsNotNull()) attack.AoePatron = _aoe;
            attack.RangeContext.Nodes.AddNotNullNoDuplicate(target);

            if (_overrideAoeNodes.IsNotNull() && _overrideAoeNodes.GetValue.Count > 0)
            {
                attack.AoeContext.Nodes.AddRange(_overrideAoeNodes.GetValue);
                attack.FillTargetsInAoe();
            }
            else if (_aoeComputer.IsNotNull())
            {
                _aoeComputer.Apply(attack);
            }
            else
            {
                attack.AoeContext.Nodes.AddNotNullNoDuplicate(target);
                attack.FillTargetsInAoe();
            }
            _currentAttack.AoeContext.Nodes.Clear();
            _currentAttack.AoeContext.Nodes.AddRange(attack.AoeContext.Nodes);
            return attack;
        }

        public AttackContext CreateSpecialActionAttack(TacticMapGraph tacticMap, CharacterInstance attacker, Node origin, Node target)
        {
            var attack = CreateAttack(tacticMap, attacker, origin, target);
            attack.IsSpecialAction = true;
            return attack;
        }
    }
}
