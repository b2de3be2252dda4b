using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Damage
{
    /// <summary>The rules of a unit's death: the player's units may be revived, the enemies may not.</summary>
    [CreateAssetMenu(fileName = "ApplyDamage", menuName = "MetalSlug/TacticMap/Damage/ApplyDamage")]
    public class ApplyDamage : RentetorScriptableObject
    {
        public ECanRevive CanRevive(CharacterInstance unit) => unit.IsNull() || unit.IsEnemy() ? ECanRevive.No : ECanRevive.Yes;
    }
}
