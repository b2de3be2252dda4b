using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Characters
{
    /// <summary>
    /// Per-unit records kept through a level: combo and power, the moves made with special actions,
    /// the turn a unit died, the special-action cost overrides, and a lock that keeps previews out
    /// of the status transactions.
    /// </summary>
    [CreateAssetMenu(fileName = "UnitsTrackedData", menuName = "MetalSlug/TacticMap/UnitsTrackedData")]
    public class UnitsTrackedData : RentetorScriptableObject
    {
        private class Record
        {
            public int combo;
            public int power;
            public int turnOfDeath = -1;
            public int overriddenCost;
            public int overriddenCostUses;
            public readonly List<(CharacterInstance unit, Node node)> moves = new List<(CharacterInstance, Node)>();
        }

        private readonly Dictionary<CharacterInstance, Record> _records = new Dictionary<CharacterInstance, Record>();
        private int _statusTransactionsLocks;

        private Record Get(CharacterInstance unit)
        {
            if (!_records.TryGetValue(unit, out var record)) _records[unit] = record = new Record();
            return record;
        }

        #region Combo
        public int CurrentCombo(CharacterInstance unit) => unit != null && _records.TryGetValue(unit, out var r) ? r.combo : 0;

        public void AddCombo(CharacterInstance unit, int amount) => Get(unit).combo = Mathf.Max(0, Get(unit).combo + amount);

        /// <summary>Spends combo, never below zero.</summary>
        public void ConsumeCombo(CharacterInstance unit, int amount) => AddCombo(unit, -Mathf.Max(0, amount));
        #endregion

        #region Power
        public int GetPower(CharacterInstance unit) => unit != null && _records.TryGetValue(unit, out var r) ? r.power : 0;

        public void SetPower(CharacterInstance unit, int power) => Get(unit).power = Mathf.Max(0, power);
        #endregion

        #region Moves and deaths
        /// <summary>The user's special action moved that unit to that tile.</summary>
        public void RecordMove(CharacterInstance user, CharacterInstance moved, Node node) => Get(user).moves.Add((moved, node));

        public IReadOnlyList<(CharacterInstance unit, Node node)> GetMoves(CharacterInstance user)
            => user != null && _records.TryGetValue(user, out var r) ? r.moves : Array.Empty<(CharacterInstance, Node)>();

        /// <summary>The turn the unit died on, -1 while it has not.</summary>
        public int TurnOfDeath(CharacterInstance unit) => unit != null && _records.TryGetValue(unit, out var r) ? r.turnOfDeath : -1;

        public void RecordDeath(CharacterInstance unit, int turn) => Get(unit).turnOfDeath = turn;
        #endregion

        #region Special action costs
        /// <summary>The user's next special actions cost that much adrenaline, for so many uses.</summary>
        public void OverrideSpecialActionCost(SAContext context, int cost, int uses)
        {
            var record = Get(context.user);
            record.overriddenCost = cost;
            record.overriddenCostUses = uses;
        }

        public bool TryGetOverriddenCost(CharacterInstance unit, out int cost)
        {
            cost = 0;
            if (unit == null || !_records.TryGetValue(unit, out var r) || r.overriddenCostUses <= 0) return false;
            cost = r.overriddenCost;
            return true;
        }

        /// <summary>
        /// The user pays its special action: the adrenaline it costs is taken off, and an override's
        /// use is spent. Returns the cost paid.
        /// </summary>
        public int PaySpecialActionCost(CharacterInstance user, SpecialActionProxy specialAction)
        {
            int cost = specialAction.AdrenalineCost(user, this);
            if (_records.TryGetValue(user, out var r) && r.overriddenCostUses > 0) r.overriddenCostUses--;
            user.SetAdrenaline(user.Adrenaline - cost);
            return cost;
        }
        #endregion

        #region Status transactions
        /// <summary>Statuses given or taken while locked (previews) are not real transactions.</summary>
        public bool StatusTransactionsLocked => _statusTransactionsLocks > 0;

        public void LockStatusTransactions(bool locked) => _statusTransactionsLocks = Mathf.Max(0, _statusTransactionsLocks + (locked ? 1 : -1));

        public LockScope LockStatusTransactionsScope() => new LockScope(this);

        public readonly struct LockScope : IDisposable
        {
            private readonly UnitsTrackedData _data;

            public LockScope(UnitsTrackedData data)
            {
                _data = data;
                _data.LockStatusTransactions(true);
            }

            public void Dispose() => _data.LockStatusTransactions(false);
        }
        #endregion
    }
}
