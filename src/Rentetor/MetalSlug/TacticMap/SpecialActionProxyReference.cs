using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Points at one special action for whoever holds the asset.</summary>
    [CreateAssetMenu(fileName = "SpecialActionProxyReference", menuName = "MetalSlug/TacticMap/SpecialActionProxyReference")]
    public class SpecialActionProxyReference : ObjectReference<SpecialActionProxy>
    {
    }
}
