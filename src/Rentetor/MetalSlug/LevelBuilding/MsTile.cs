using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>A kind of ground tile the level is painted with (grass, water, metal...): the tile a node is built from.</summary>
    [CreateAssetMenu(fileName = "MsTile", menuName = "MetalSlug/LevelBuilding/MsTile")]
    public class MsTile : RentetorScriptableObject
    {
        [SerializeField] private bool _isHole;

        /// <summary>A hole the level was built with: nothing stands on its nodes.</summary>
        public bool IsHole => _isHole;
    }
}
