using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons.UI
{
    /// <summary>
    /// Shows an area's pattern as a grid: one lit cell an offset of the pattern, the target's cell
    /// at the centre. A plain stand-in for the drawing: it keeps the cells it lights, and hides
    /// when there is no pattern.
    /// </summary>
    public class AoEPatronView : MonoBehaviour
    {
        private readonly List<Vector2Int> _litCells = new List<Vector2Int>();

        public AoEPatron Patron { get; private set; }
        public IReadOnlyList<Vector2Int> LitCells => _litCells;

        public void Setup(AoEPatron patron)
        {
            Patron = patron;
            _litCells.Clear();
            if (patron != null) _litCells.AddRange(patron.Cells);
            gameObject.SetActive(patron != null);
        }
    }
}
