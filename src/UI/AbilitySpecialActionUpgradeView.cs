/*
 * Shows how a special action changes between two abilities: the context's ability versus its
 * requirement. SetUp looks both up in a table and takes the difference in adrenaline cost and in
 * minimum and maximum range. Each delta goes to an UpgradeTarget, which publishes the number and
 * the modified, upgrade and downgrade flags to bound targets and applies a named text style. When
 * either ability or either table entry is missing, all three targets get a delta of 0.
 */
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using Rentetor.Tools.Localization;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Abilities;
using TMPro;
using System.Collections.Generic;

namespace Rentetor.MetalSlug.SpecialActions.UI
{
    internal class AbilitySpecialActionUpgradeView : AbilityUiElement
    {
        [SerializeField]
        private AbilitySpecialActionsTable _specialActionTables = default;
        [SerializeField]
        private CharacteristicUpgradeStyleDescriptor _style = default;

        [SerializeField]
        private UpgradeTarget _adrCost = default;
        [SerializeField]
        private UpgradeTarget _minRange = default;
        [SerializeField]
        private UpgradeTarget _maxRange = default;

        [SerializeField]
        private List<Ability> _circleAbilities = default;
        [SerializeField]
        private List<Ability> _overObstacleAbilities = default;


        protected override void SetUp(AbilityContext ctx)
        {
            // The null-conditional on ctx makes a null context yield null for both abilities,
            // which then falls into the zero branch below.
            Ability ability = ctx?.ability.Safe(),
                requirement = ctx?.requirement.Safe();

            // We can't calculate the value of no ability.
            if (ability == null || requirement == null
                || !_specialActionTables.TryGetValue(ability, out SpecialActionProxy ability1SA)
                || !_specialActionTables.TryGetValue(requirement, out SpecialActionProxy ability2SA))
            {
                SetupTarget(_adrCost, 0);
                SetupTarget(_minRange, 0);
                SetupTarget(_maxRange, 0);
                return;
            }

            // Calculate diff in adr cost and ranges
            int delta = ability1SA.AdrenalineCost() - ability2SA.AdrenalineCost();
            // A positive delta means the ability costs more than its requirement, for example 5
            // versus 3 gives +2. Whether that reads as a downgrade is decided by the target's
            // characteristic or by _lessIsMore.
            SetupTarget(_adrCost, delta);

            // The subtraction is component-wise: ranges (1,4) and (1,3) give (0,1), so only the
            // max-range target reports a change.
            Vector2Int range = Range(ability1SA) - Range(ability2SA);
            SetupTarget(_minRange, range.x);
            SetupTarget(_maxRange, range.y);
        }

        private void SetupTarget(UpgradeTarget target, int delta) => target?.Setup(_style, delta);
        /// <summary>
        /// The characteristics of the min and max targets serve as the keys for reading the range.
        /// They are passed along with the circle and over-obstacle ability lists.
        /// </summary>
        private Vector2Int Range(SpecialActionProxy sa) => sa.Range(_minRange.Characteristic, _maxRange.Characteristic,
            _circleAbilities, _overObstacleAbilities);


        [System.Serializable]
        private class UpgradeTarget
        {
            [SerializeField]
            private Characteristic _characteristic;
            [SerializeField]
            private bool _lessIsMore;
            [SerializeField]
            private TMP_Text _tmp;
            [SerializeField]
            private LocalizeStringVariable _variable;

            [SerializeField]
            private BoolTarget _isModified;
            [SerializeField]
            private BoolTarget _isUpgrade;
            [SerializeField]
            private BoolTarget _isDowngrade;

            [SerializeField]
            private IntTarget _delta;

            public Characteristic Characteristic => _characteristic;


            public void Setup(CharacteristicUpgradeStyleDescriptor styles, int delta)
            {
                _delta.SafeSetValue(delta);

                bool modified, isDowngrade;
                string style;
                // A Unity object converts to false when unassigned or destroyed, so such a
                // characteristic takes the else branch.
                if (_characteristic)
                {
                    // With a characteristic - less is more is defined by the characteristic.
                    modified = styles.IsModified(_characteristic, delta, out isDowngrade);
                    styles.TryGetStyle(_characteristic, delta, out style);
                }
                else
                {
                    modified = delta != 0;
                    // Without a characteristic, _lessIsMore flips the meaning of the sign: with it
                    // set, +2 is a downgrade; without it, -2 is. A zero delta is never a
                    // downgrade.
                    isDowngrade = _lessIsMore ? delta > 0 : delta < 0;
                    styles.TryGetStyle(modified, isDowngrade, out style);
                }

                _isModified.SafeSetValue(modified);
                // Both flags require modified, so an unchanged value shows neither upgrade nor
                // downgrade.
                _isUpgrade.SafeSetValue(modified && !isDowngrade);
                _isDowngrade.SafeSetValue(modified & isDowngrade);

                if (_tmp.IsNotNull())
                {
                    // The lookup result is not checked, so a failed lookup assigns null to
                    // textStyle.
                    TryGetStyle(style, out TMP_Style tmpStyle);
                    _tmp.textStyle = tmpStyle;
                }

                if (_variable.IsNotNull())
                {
                    _variable.SetStyle(style);
                }
            }

            private bool TryGetStyle(string styleName, out TMP_Style style)
            {
                // Looks in the text component's own style sheet first and then in the global
                // default sheet from TMP_Settings; the first non-null match wins.
                if ((style = _tmp.Safe()?.styleSheet.Safe()?.GetStyle(styleName)) != null) return true;
                if ((style = TMP_Settings.defaultStyleSheet.Safe()?.GetStyle(styleName)) != null) return true;
                return false;
            }
        }
    }
}
