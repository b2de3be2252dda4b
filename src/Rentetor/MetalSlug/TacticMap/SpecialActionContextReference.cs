using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Points at the special action being aimed or run, for the views and tutorials.</summary>
    [CreateAssetMenu(fileName = "SpecialActionContextReference", menuName = "MetalSlug/TacticMap/SpecialActionContextReference")]
    public class SpecialActionContextReference : ObjectReference<SAContext>
    {
    }
}
