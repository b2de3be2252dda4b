using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>The path currently shown for a unit's move, shared by what shows and clears it.</summary>
    [CreateAssetMenu(fileName = "PathContextReference", menuName = "MetalSlug/TacticMap/PathContextReference")]
    public class PathContextReference : ObjectReference<PathContext>
    {
        /// <summary>Forgets the path when it is the unit's.</summary>
        public void Clear(CharacterInstance unit)
        {
            if (HasValue && Object.Owner == unit) SetObject(null);
        }
    }
}
