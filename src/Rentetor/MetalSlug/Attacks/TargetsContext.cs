using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;

namespace Rentetor.MetalSlug.Attacks
{
    /// <summary>
    /// What an attack hits, with the damage each one takes: a fixed amount, or (when none is given)
    /// the attacker's damage when the attack is previewed or run.
    /// </summary>
    public class TargetsContext
    {
        public const int AttackerDamage = -1;

        private readonly List<Target> _targets = new List<Target>();
        private readonly List<int> _damages = new List<int>();

        public IReadOnlyList<Target> Targets => _targets;

        public int GetTargetsCount() => _targets.Count;

        public bool Contains(Target target) => _targets.Contains(target);

        public void Add(CharacterInstance character, int damage = AttackerDamage) => Add(new Target(character, character.CurrentNode), damage);

        /// <summary>A boss is hit through its module on the node.</summary>
        public void Add(BossModuleInstance module, Node node, int damage = AttackerDamage) => Add(new Target(module.Boss, node), damage);

        /// <summary>A target added again takes both fixed damages; once the attacker's damage is one of them, the target keeps its first.</summary>
        public void Add(Target target, int damage)
        {
            int index = _targets.IndexOf(target);
            if (index < 0)
            {
                _targets.Add(target);
                _damages.Add(damage);
            }
            else if (damage >= 0 && _damages[index] >= 0)
            {
                _damages[index] += damage;
            }
        }

        public void Remove(Target target)
        {
            int index = _targets.IndexOf(target);
            if (index < 0) return;
            _targets.RemoveAt(index);
            _damages.RemoveAt(index);
        }

        /// <summary>The damage the target takes, given the attacker's damage.</summary>
        public int GetDamage(int index, int attackerDamage)
        {
            int damage = _damages[index];
            return damage == AttackerDamage ? attackerDamage : damage;
        }

        public void CopyTo(TargetsContext other, int attackerDamage)
        {
            for (int i = 0; i < _targets.Count; i++) other.Add(_targets[i], GetDamage(i, attackerDamage));
        }

        public void Reset()
        {
            _targets.Clear();
            _damages.Clear();
        }
    }
}
