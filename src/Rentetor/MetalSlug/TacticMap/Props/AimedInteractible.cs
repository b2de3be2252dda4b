using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>An interactible that is aimed (a turret, a crane...): its user picks more tiles before it is activated.</summary>
    public class AimedInteractible : Interactible, IAdditionalTargetsInteractible
    {
        [SerializeField, Min(0)] private int _additionalTargets = 1;

        public int AdditionalTargetsCount() => _additionalTargets;
    }
}
