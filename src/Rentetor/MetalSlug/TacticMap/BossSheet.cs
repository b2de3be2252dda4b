using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A kind of boss: a body of several tiles standing on the layer BaseHeight.</summary>
    [CreateAssetMenu(fileName = "BossSheet", menuName = "MetalSlug/TacticMap/BossSheet")]
    public class BossSheet : RentetorScriptableObject
    {
        [SerializeField] private int _baseHeight;

        /// <summary>The elevation (z) of the tiles the boss stands on; its body's higher tiles are above it.</summary>
        public int BaseHeight => _baseHeight;
    }
}
