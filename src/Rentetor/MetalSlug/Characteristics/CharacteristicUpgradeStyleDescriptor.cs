using UnityEngine;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>
    /// How a change of a value is shown: the text style of an upgrade, a downgrade or no change.
    /// Whether a rise is an upgrade is the characteristic's (a lower cost is the better one).
    /// </summary>
    [CreateAssetMenu(fileName = "CharacteristicUpgradeStyleDescriptor", menuName = "MetalSlug/Characteristics/CharacteristicUpgradeStyleDescriptor")]
    public class CharacteristicUpgradeStyleDescriptor : ScriptableObject
    {
        [SerializeField] private string _unmodifiedStyle;
        [SerializeField] private string _upgradeStyle;
        [SerializeField] private string _downgradeStyle;

        public bool IsModified(Characteristic characteristic, int delta, out bool isDowngrade)
        {
            isDowngrade = characteristic.LessIsMore ? delta > 0 : delta < 0;
            return delta != 0;
        }

        public bool TryGetStyle(Characteristic characteristic, int delta, out string style)
            => TryGetStyle(IsModified(characteristic, delta, out bool isDowngrade), isDowngrade, out style);

        public bool TryGetStyle(bool modified, bool isDowngrade, out string style)
        {
            style = !modified ? _unmodifiedStyle : isDowngrade ? _downgradeStyle : _upgradeStyle;
            return !string.IsNullOrEmpty(style);
        }
    }
}
