using UnityEngine;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.SpecialActions.Conditions {
    [CreateAssetMenu(fileName = "OverheadCanReachTargetCondition", menuName = "MetalSlug/SpecialActions/Conditions/OverheadCanReachTargetCondition")]
    internal class OverheadCanReachTargetCondition : SpecialActionCondition {
        [SerializeField] UnitsRangeCache _rangeCache = null;
        [SerializeField] PathFactory _pathFactory = null;

        public override ConditionDescription GetDescription()
            => new ConditionDescription() {
                description = ToString(),
            };

        /// <summary>
        /// Always allows use; reachability is judged per target in CanValidate.
        /// </summary>
        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
            => true;
        /// <summary>
        /// Passes at once if the user's cached range already has a valid path to the target;
        /// otherwise it falls back to building a fresh path.
        /// </summary>
        public override bool CanValidate(SAContext context, Node target) {
            if (_rangeCache.TryGetRange(context.user, out UnitRange range))
                if (range.HasValidPathTo(target))
                    return true;

            // The using block disposes the path context. The fallback passes only when the path
            // has nonzero length and ends exactly on the target, so a zero-length path or one that
            // stops short fails.
            using (PathContext path = _pathFactory.CreatePath(context.tacticMap, context.user, target))
                return path.Distance > 0 && path.Target == target;
        }
    }
}
