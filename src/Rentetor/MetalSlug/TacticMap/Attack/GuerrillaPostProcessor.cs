using System.Collections;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap.Path;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>Guerrilla (hit and run): a unit with the ability gets extra movement after each of its attacks.</summary>
    [CreateAssetMenu(fileName = nameof(GuerrillaPostProcessor), menuName = "MetalSlug/TacticMap/AttackPostProcess/" + nameof(GuerrillaPostProcessor))]
    public class GuerrillaPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Ability _guerrilla;
        [SerializeField] private int _bonusMovementPoints = 2;
        [SerializeField] private ApplyBonusMovement _applyBonusMovement;

        public override IEnumerator PostProcess(AttackContext attack)
        {
            if (attack.Executed && !attack.IsDummy && attack.Attacker != null && attack.Attacker.HasAbility(_guerrilla))
                yield return _applyBonusMovement.AddBonusMovementFeedback(attack.Attacker, _bonusMovementPoints, _guerrilla);
        }

        /// <summary>Gives the unit the extra movement at once, with no attack and whatever its abilities.</summary>
        public void ForceTrigger(CharacterInstance unit) => _applyBonusMovement.AddBonusMovement(unit, _bonusMovementPoints);
    }
}
