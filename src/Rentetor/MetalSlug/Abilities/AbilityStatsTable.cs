/*
 * Maps each ability to a set of stats and resolves localization placeholders that read those
 * stats. A chain of selectors narrows things down step by step. An Ability value is looked up in
 * the table and bundled with its stats. A selector can then hand back the bundle or pick a
 * characteristic. Once a characteristic is picked, its value is read and wrapped in the configured
 * format. Each step sets the bundle as its result, so the next selector in the chain gets it back
 * as its current value and continues from there.
 */
using Rentetor.MetalSlug.Characteristics;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.Tables.Generic;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace Rentetor.MetalSlug.Abilities
{
    [CreateAssetMenu(fileName = "AbilityStatsTable.table.asset", menuName = "MetalSlug/Abilities/" + nameof(AbilityStatsTable))]
    public class AbilityStatsTable : AssetTable<Ability, Stats>
    {

    }

    [System.Serializable]
    public class AbilityStatsTableSource : ISource
    {
        /// <summary>
        /// Carries the chain's state between selectors. Characteristic stays null and Value stays 0
        /// until a characteristic is picked, and when the bundle is written out only Value is
        /// printed.
        /// </summary>
        [System.Serializable]
        private struct SAbilityStatValue : ILocalizable
        {
            public Ability Ability;
            public Stats Stats;
            public Characteristic Characteristic;
            public int Value;

            public void WriteLocalization(IFormattingInfo formattingInfo)
            {
                formattingInfo.WriteFormat(Value);
            }
        }

        [SerializeField]
        private SelectorProviderUnique<Characteristic> _characteristics;

        [SerializeField]
        private LocalizeVariableDescription _characteristic;

        [SerializeField]
        private AbilityStatsTable _table;

        [SerializeField]
        private LocalizeVariableDescription _selector;

        [SerializeField]
        private SFormat _format;

        public bool TryEvaluateSelector(ISelectorInfo selectorInfo)
        {
            // When an earlier selector already produced a bundle, the chain continues from it
            // instead of starting over from an ability.
            object result = selectorInfo.CurrentValue;
            SAbilityStatValue abilityStatValue;
            if (result is SAbilityStatValue aStat)
            {
                abilityStatValue = aStat;
            }
            else
            {
                // Fails the selector when the current value does not wrap an Ability, or when the
                // table has no stats for that ability.
                if (!selectorInfo.TryGetWrappedValue<Ability>(out var ability) || !_table.TryGetValue(ability, out var stats))
                {
                    return false;
                }

                abilityStatValue = new SAbilityStatValue
                {
                    Ability = ability,
                    Stats = stats,
                    Characteristic = null,
                    Value = 0,
                };
            }

            // Matching the plain selector returns the bundle unchanged, so a later selector can go
            // on to pick a characteristic from it.
            if (_selector.Match(selectorInfo))
            {
                return selectorInfo.SetWrappedResult(abilityStatValue);
            }

            var stat = abilityStatValue.Stats.Safe();
            var characteristic = abilityStatValue.Characteristic.Safe();

            // The characteristic-name selector only applies after a characteristic is already in
            // the bundle, and it yields the characteristic itself rather than its value.
            if (characteristic && _characteristic.Match(selectorInfo))
            {
                return selectorInfo.SetWrappedResult(characteristic);
            }

            // With no characteristic yet, one is chosen from the stat's keys; if the stat is null,
            // a null key set is passed on.
            if (!characteristic && !_characteristics.TryGetValue(selectorInfo, stat?.Keys, out characteristic))
            {
                return false;
            }

            // The bundle is updated in place before wrapping, so the formatted result carries the
            // ability, stats, characteristic and value together.
            abilityStatValue.Characteristic = characteristic;
            abilityStatValue.Value = stat.Get(characteristic);
            result = _format.WrappValue(abilityStatValue, characteristic);
            return selectorInfo.SetWrappedResult(result);
        }
    }
}
