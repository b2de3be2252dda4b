using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A prop that attacks and charges break (a crate, a barrel); it may stand raised above its tile.</summary>
    public class Destructible : PropModule
    {
        [SerializeField] private int _elevation;

        /// <summary>Brings the prop down onto its tile.</summary>
        public void SetGroundElevation()
        {
            _elevation = 0;
            if (Origin != null) transform.position = Origin.ElevatedPosition;
        }
    }
}
