using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Path
{
    /// <summary>
    /// Each unit's walking range, computed when first asked for and kept while the unit stays on
    /// its tile with the same movement points, until the flow clears it (something moved).
    /// </summary>
    [CreateAssetMenu(fileName = nameof(UnitsRangeCache), menuName = "MetalSlug/TacticMap/" + nameof(UnitsRangeCache))]
    public class UnitsRangeCache : RentetorScriptableObject
    {
        [SerializeField] private PathFactory _pathFactory;

        private readonly Dictionary<CharacterInstance, UnitRange> _ranges = new Dictionary<CharacterInstance, UnitRange>();

        /// <summary>The unit's range; false for a unit that is not on a map.</summary>
        public bool TryGetRange(CharacterInstance unit, out UnitRange range)
        {
            range = null;
            if (unit == null || unit.Graph == null || unit.CurrentNode == null)
            {
                return false;
            }

            if (!_ranges.TryGetValue(unit, out range) || range.Origin != unit.CurrentNode || range.MovementPoints != unit.MovementPoints)
            {
                _ranges[unit] = range = Compute(unit);
            }

            return true;
        }

        public void Clear() => _ranges.Clear();

        private UnitRange Compute(CharacterInstance unit)
        {
            var range = new UnitRange(unit.CurrentNode, unit.MovementPoints);
            foreach (Node node in unit.Graph.Nodes)
            {
                if (node == unit.CurrentNode || node.Distance(unit.CurrentNode) > unit.MovementPoints)
                {
                    continue;
                }

                using (PathContext path = _pathFactory.CreatePath(unit.Graph, unit, node))
                {
                    if (path.Target == node && path.Distance <= unit.MovementPoints)
                    {
                        range.AddReachable(node);
                    }
                }
            }

            return range;
        }
    }
}
