using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A mine on a node: it explodes when a unit walks onto it or when it is detonated.</summary>
    public class LandMine : PropModule
    {
        [SerializeField] private int _damage = 1;

        public int Damage => _damage;

        public void SetDamage(int damage) => _damage = damage;
    }
}
