using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A state put on a unit for some turns (mind control, a counter...).</summary>
    [CreateAssetMenu(fileName = "Status", menuName = "MetalSlug/TacticMap/Status")]
    public class Status : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField, Min(0)] private int _defaultDuration = 1;

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        /// <summary>Turns a status lasts when it is given with no duration.</summary>
        public int DefaultDuration => _defaultDuration;

        public override string ToString() => DisplayName;
    }
}
