using System.Collections;
using System.Linq;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A land mine laid by a unit; its owner is the one its explosion attacks for.</summary>
    public class ElectricMine : LandMine
    {
        private CharacterInstance _owner;

        /// <summary>The animation the mine's view was last asked to play (a stand-in: nothing is drawn).</summary>
        public string CurrentAnimation { get; private set; }

        public void SetOwner(CharacterInstance owner) => _owner = owner;

        /// <summary>The unit that laid the mine, while it is still alive on this map.</summary>
        public bool TryGetOwner(TacticMapGraph tacticMap, out CharacterInstance owner)
        {
            owner = _owner != null && _owner.Alive && tacticMap.Entities.Contains(_owner) ? _owner : null;
            return owner != null;
        }

        /// <summary>
        /// The mine's explosion as its owner's attack on the area around the mine (the factory's
        /// area); none without a living owner.
        /// </summary>
        public bool TryGetAttack(TacticMapGraph tacticMap, AttackFactory attackFactory, out AttackContext attack)
        {
            attack = Active && TryGetOwner(tacticMap, out var owner) ? attackFactory.CreateAttack(tacticMap, owner, Origin, Origin) : null;
            return attack != null;
        }

        public IEnumerator PlayAnim(string anim)
        {
            CurrentAnimation = anim;
            yield break;
        }
    }
}
