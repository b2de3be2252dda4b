using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>A kind of ground tile the level is painted with (grass, water, metal...): the tile a node is built from.</summary>
    [CreateAssetMenu(fileName = "MsTile", menuName = "MetalSlug/LevelBuilding/MsTile")]
    public class MsTile : RentetorScriptableObject
    {
    }
}
