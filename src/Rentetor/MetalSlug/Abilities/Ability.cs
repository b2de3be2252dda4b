using UnityEngine;

namespace Rentetor.MetalSlug.Abilities
{
    /// <summary>A passive or active ability a unit may have: a key that effects and tables look up.</summary>
    [CreateAssetMenu(fileName = "Ability", menuName = "MetalSlug/Abilities/Ability")]
    public class Ability : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;

        public override string ToString() => DisplayName;
    }
}
