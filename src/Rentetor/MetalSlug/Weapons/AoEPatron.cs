using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>An area of effect's pattern: the tiles it covers, as offsets from its target, laid out facing NE.</summary>
    [CreateAssetMenu(fileName = "AoEPatron", menuName = "MetalSlug/Weapons/AoEPatron")]
    public class AoEPatron : ScriptableObject
    {
        [SerializeField] private List<Vector2Int> _cells = new List<Vector2Int>();

        public IReadOnlyList<Vector2Int> Cells => _cells;

        public bool IsEmpty() => _cells == null || _cells.Count == 0;
    }
}
