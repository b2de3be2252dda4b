using System.Collections;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The gunbot of the player's party: once destroyed (by an attack, its own self-destruct or
    /// the loss of the unit it assists), it leaves the party and the map.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(GunbotDestroyedAttackPostProcessor), menuName = "MetalSlug/TacticMap/AttackPostProcess/" + nameof(GunbotDestroyedAttackPostProcessor))]
    public class GunbotDestroyedAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private CharacterSheet _gunbot;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private string _destroyedAnim = "selfDestruct";

        /// <summary>A gunbot the attack destroyed is taken away.</summary>
        public override IEnumerator PostProcess(AttackContext attack)
        {
            if (TryCleanDeadGunbot(out IEnumerator clean))
                yield return clean;
        }

        /// <summary>Destroys the living gunbot: it plays its destruction, dies and is taken away.</summary>
        public bool TryDeactivateGunbot(out IEnumerator routine)
        {
            routine = TryGetGunbot(true, out var gunbot) ? Deactivate(gunbot) : null;
            return routine != null;
        }

        /// <summary>Takes a dead gunbot out of the party and off the map.</summary>
        public bool TryCleanDeadGunbot(out IEnumerator routine)
        {
            routine = TryGetGunbot(false, out var gunbot) ? _flow.RemovePlayerCharacter(gunbot) : null;
            return routine != null;
        }

        private IEnumerator Deactivate(CharacterInstance gunbot)
        {
            yield return gunbot.PlayAnimThenHide(_destroyedAnim);
            gunbot.KillImmediate(true);
            yield return _flow.RemovePlayerCharacter(gunbot);
        }

        private bool TryGetGunbot(bool alive, out CharacterInstance gunbot)
        {
            gunbot = _playerParty.AllInstances.Find(unit => unit != null && unit.Sheet == _gunbot && unit.Alive == alive);
            return gunbot != null;
        }
    }
}
