using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Points at one unit (the selected one, a designated target) for whoever holds the asset.</summary>
    [CreateAssetMenu(fileName = "CharacterInstanceReference", menuName = "MetalSlug/TacticMap/CharacterInstanceReference")]
    public class CharacterInstanceReference : ObjectReference<CharacterInstance>
    {
    }
}
