using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A trampoline units bounce on, a limited number of times.</summary>
    public class Trampoline : PropModule
    {
        [SerializeField] private int _maxUses = 2;

        public int MaxUses => _maxUses;
        public bool Revealed { get; private set; }
        public override bool BlocksNode => false;

        public void SetMaxUses(int maxUses) => _maxUses = maxUses;

        /// <summary>Shows the trampoline once it is spawned (a stand-in animation that ends at once).</summary>
        public IEnumerator Reveal()
        {
            Revealed = true;
            yield break;
        }

        /// <summary>Takes the trampoline off the map.</summary>
        public IEnumerator Destroy()
        {
            Revealed = false;
            Prop.TacticMap.DeactivateProp(Prop);
            yield break;
        }
    }
}
