/*
 * Shows a special action's range in the UI. The context derives the range from the min and max
 * characteristics and the two ability lists, together with flags for cross, circle and
 * over-obstacle shapes. The view writes the formatted range to the optional text and each value to
 * its bound target.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools;
using Rentetor.Tools.Formattor;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions.UI
{
    internal class SpecialActionRangeView : SpecialActionUiElement
    {
        [SerializeField] private RangeFormattor   _formattor;
        [SerializeField] private Characteristic  _minRangeChar;
        [SerializeField] private Characteristic  _maxRangeChar;
        [SerializeField] private List<Ability>    _circleAbilities;
        [SerializeField] private List<Ability>    _overObstacleAbilities;
        [SerializeField] private RentetorText      _text;
        [SerializeField] private IntTarget       _minRange;
        [SerializeField] private IntTarget       _maxRange;
        [SerializeField] private BoolTarget      _rangeTypeCrossShape;
        [SerializeField] private BoolTarget      _rangeTypeCircleShape;
        [SerializeField] private BoolTarget      _rangeTypeOver;

        protected override void SetUp(SpecialActionUiContext context)
        {
            // x is the minimum and y the maximum, e.g. a range of (1, 4) sets _minRange to 1 and
            // _maxRange to 4 and formats both into the text.
            Vector2Int range = context.Range(_minRangeChar, _maxRangeChar, _circleAbilities, _overObstacleAbilities
                , out var crossShape, out var circleShape, out var areaOnTop);

            // The text component is optional; when none is assigned the range is not formatted.
            if(_text.IsNotNull()) _text.SafeSetText(_formattor.Format(range));
            
            _minRange.SafeSetValue(range.x);
            _maxRange.SafeSetValue(range.y);
            // Each shape flag goes to its own bool target, so several shape indicators can be on
            // at once.
            _rangeTypeCrossShape.SafeSetValue(crossShape);
            _rangeTypeCircleShape.SafeSetValue(circleShape);
            _rangeTypeOver.SafeSetValue(areaOnTop);
        }
    }
}
