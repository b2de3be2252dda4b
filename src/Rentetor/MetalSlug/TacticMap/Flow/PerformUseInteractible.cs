using System.Collections;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>The flow's step where a unit uses an interactible prop.</summary>
    public class PerformUseInteractible : MonoBehaviour
    {
        public IEnumerator Run(CharacterInstance user, Interactible interactible)
            => interactible.Run(new InteractibleContext { tacticMap = user.Graph, user = user });
    }
}
