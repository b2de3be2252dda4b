using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Attacks;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx.Weapons;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// One attack: who attacks from which tile towards which pivot, its range, its area and what it
    /// hits with which damage, its flags, and whether it has been run. Attacks merged into it add
    /// their targets and tiles. Before it runs, its kills are the predicted ones (the damage reaches
    /// the target's health); once run, the targets that died. Pooled: disposing it frees it.
    /// </summary>
    public class AttackContext : IDisposable
    {
        public readonly NodesContext RangeContext = new NodesContext();
        public readonly NodesContext AoeContext = new NodesContext();
        public readonly TargetsContext TargetsContext = new TargetsContext();

        private ExtendedGraph _extendGraph;

        public TacticMapGraph TacticMap { get; private set; }
        public CharacterInstance Attacker { get; private set; }
        public Node Origin { get; private set; }
        public Node Pivot { get; private set; }
        public EDirection Direction { get; private set; }
        public AoEPatron AoePatron { get; set; }
        /// <summary>The attacker's characteristic its damage is read from, when it is previewed or run.</summary>
        public Characteristic DamageCharacteristic { get; set; }
        public int Cost { get; private set; }
        /// <summary>A dummy attack is only shown: running it deals no damage.</summary>
        public bool IsDummy { get; private set; } = true;
        public bool PlayAttackAnim { get; private set; } = true;
        public bool NoHitAnim { get; set; }
        public bool IsSpecialAction { get; set; }
        public bool IsPathAndAttackSpecialAction { get; set; }
        public bool Executed { get; private set; }
        /// <summary>Set on a follow-up attack: the ally whose action triggered it.</summary>
        public SPerpetualAction PerpetualAction { get; set; }
        /// <summary>The FX it was fired with.</summary>
        public WeaponFxSheet Fx { get; set; }
        /// <summary>Tiles over void the range reached.</summary>
        public ExtendedGraph ExtendGraph => _extendGraph ??= new ExtendedGraph(TacticMap);

        /// <summary>The attacker's damage now, from its damage characteristic, with what its weapon's modifiers add.</summary>
        public int Damage => Attacker != null && DamageCharacteristic != null
            ? Math.Max(0, Attacker.GetCharacteristicValue(DamageCharacteristic) + (Attacker.EquippedWeapon.IsNotNull() ? Attacker.EquippedWeapon.GetModifiersBonus(DamageCharacteristic) : 0))
            : 0;

        /// <summary>Clears the attack and sets who attacks from where towards which pivot. False without a map.</summary>
        public bool TryReset(TacticMapGraph tacticMap, CharacterInstance attacker, Node origin, Node pivot)
        {
            Clear();
            TacticMap = tacticMap;
            Attacker = attacker;
            // The attack hits the area of the attacker's weapon until it is given another.
            AoePatron = attacker.IsNotNull() && attacker.EquippedWeapon.IsNotNull() ? attacker.EquippedWeapon.Aoe : null;
            Origin = origin;
            RangeContext.Origin = origin;
            AoeContext.Origin = origin;
            ForceSetPivot(pivot);
            return tacticMap != null;
        }

        public void SetAttacker(CharacterInstance attacker) => Attacker = attacker;

        public void ForceSetPivot(Node pivot)
        {
            Pivot = pivot;
            if (Origin != null && pivot != null && pivot != Origin) Direction = Origin.DirectionToNotAligned(pivot);
            else if (Attacker != null) Direction = Attacker.CurrentDirection;
        }

        public void SetDirection(EDirection direction) => Direction = direction;
        public void SetCost(int cost) => Cost = cost;
        public void SetIsDummy(bool dummy) => IsDummy = dummy;

        public void SetIsDummy(bool isDummy, bool playAttackAnim)
        {
            IsDummy = isDummy;
            PlayAttackAnim = playAttackAnim;
        }

        public void SetExecuted() => Executed = true;

        /// <summary>The damage the target at that index takes.</summary>
        public int GetDamage(int index) => TargetsContext.GetDamage(index, Damage);

        /// <summary>Adds the other attack's tiles and targets (its damage as it is now, or this one's when it has no damage characteristic yet) to this one.</summary>
        public void Merge(AttackContext other)
        {
            if (other == null || other == this) return;
            if (TacticMap == null) TacticMap = other.TacticMap;
            if (Attacker == null) Attacker = other.Attacker;
            foreach (var node in other.RangeContext.Nodes) RangeContext.Nodes.AddNotNullNoDuplicate(node);
            foreach (var node in other.AoeContext.Nodes) AoeContext.Nodes.AddNotNullNoDuplicate(node);
            other.TargetsContext.CopyTo(TargetsContext, other.DamageCharacteristic != null ? other.Damage : TargetsContext.AttackerDamage);
            Executed |= other.Executed;
        }

        #region Targets
        /// <summary>Adds every living unit in the area as a target, but the attacker and its allies.</summary>
        public void FillTargetsInAoe()
        {
            foreach (var node in AoeContext.Nodes)
            {
                if (TacticMap == null || !TacticMap.TryFindCharacterOnNode(node, out var unit) || !unit.Alive || unit == Attacker) continue;
                if (Attacker != null && Attacker.Party != null && unit.Party == Attacker.Party) continue;
                if (!TargetsContext.Contains(new Target(unit, unit.CurrentNode))) TargetsContext.Add(unit);
            }
        }

        public int CountTargetsHit() => TargetsContext.GetTargetsCount();

        public void FillTargetsHit(List<Target> targets)
        {
            foreach (var target in TargetsContext.Targets) targets.AddNotNullNoDuplicate(target);
        }

        public void RemoveTarget(Target target) => TargetsContext.Remove(target);

        /// <summary>Whether the unit dies of this attack: predicted before it runs, seen after.</summary>
        public bool WillBeKilled(CharacterInstance unit)
        {
            var targets = TargetsContext.Targets;
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i].Character == unit) return IsKilled(i);
            }
            return false;
        }

        public int CountTargetsKilledRecursive() => Count(false, true);
        public int CountEnemiesOrBossKilledRecursive() => Count(true, true);
        public int CountEnemiesOrBossHitRecursive() => Count(true, false);

        public PoolableList<CharacterInstance> PoolEnemiesOrBossHitRecursive(out List<CharacterInstance> units)
        {
            var handle = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var target in TargetsContext.Targets)
            {
                if (IsEnemyOrBoss(target)) units.AddNotNullNoDuplicate(target.Character);
            }
            return handle;
        }

        /// <summary>The units this attack is predicted to kill, from their health before it runs.</summary>
        public PoolableList<CharacterInstance> Predictive_PoolUnitsKilledRecursive(out List<CharacterInstance> units)
        {
            var handle = PoolableList<CharacterInstance>.Pool(out units);
            var targets = TargetsContext.Targets;
            for (int i = 0; i < targets.Count; i++)
            {
                var unit = targets[i].Character;
                if (unit != null && GetDamage(i) >= unit.HP) units.AddNotNullNoDuplicate(unit);
            }
            return handle;
        }

        private int Count(bool enemiesOrBossOnly, bool killedOnly)
        {
            int count = 0;
            var targets = TargetsContext.Targets;
            for (int i = 0; i < targets.Count; i++)
            {
                if (enemiesOrBossOnly && !IsEnemyOrBoss(targets[i])) continue;
                if (killedOnly && !IsKilled(i)) continue;
                count++;
            }
            return count;
        }

        private bool IsKilled(int index)
        {
            var unit = TargetsContext.Targets[index].Character;
            if (unit == null) return false;
            return Executed ? !unit.Alive : unit.Alive && GetDamage(index) >= unit.HP;
        }

        private static bool IsEnemyOrBoss(Target target) => target.Character != null ? target.Character.IsEnemy() : target.entity != null;
        #endregion

        public void Clear()
        {
            RangeContext.Reset();
            AoeContext.Reset();
            TargetsContext.Reset();
            _extendGraph = null;
            TacticMap = null;
            Attacker = null;
            Origin = Pivot = null;
            Direction = EDirection.None;
            AoePatron = null;
            Fx = null;
            PerpetualAction = default;
            DamageCharacteristic = null;
            Cost = 0;
            IsDummy = true;
            PlayAttackAnim = true;
            NoHitAnim = IsSpecialAction = IsPathAndAttackSpecialAction = Executed = false;
        }

        /// <summary>Clears the attack and gives it back to the pool.</summary>
        public void Dispose()
        {
            Clear();
            StaticPooler.Free(this);
        }
    }
}
