using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>The flow's step where a unit rescues a prisoner.</summary>
    public class BasePerformRescuePrisoner : MonoBehaviour
    {
        /// <summary>Frees the prisoner; the user walks up and plays its animation first when shown.</summary>
        public virtual IEnumerator Run(CharacterInstance user, PrisonerInstance prisoner, bool show)
        {
            if (prisoner.Rescued) yield break;
            if (show) yield return user.PlayAnimTowards("rescue", prisoner.CurrentNode);
            prisoner.Rescue(user);
        }
    }
}
