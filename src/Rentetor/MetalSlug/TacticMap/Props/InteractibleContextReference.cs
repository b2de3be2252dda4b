using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>The interactible context the level shares with the assets that use interactibles.</summary>
    [CreateAssetMenu(fileName = "InteractibleContextReference", menuName = "MetalSlug/TacticMap/Props/InteractibleContextReference")]
    public class InteractibleContextReference : ObjectReference<InteractibleContext>
    {
    }
}
