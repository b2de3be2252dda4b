/*
 * Holds one unit and one animation name at a time: Set replaces any earlier pair, Clear empties
 * it, and TryGet answers true only for that same unit with a non-empty name.
 */
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>A shared asset that, while set, gives a unit another attack animation.</summary>
    [CreateAssetMenu(fileName = "AttackAnimationOverrideContext", menuName = "MetalSlug/TacticMap/Attack/AttackAnimationOverrideContext")]
    public class AttackAnimationOverrideContext : RentetorScriptableObject
    {
        private CharacterInstance _unit;
        private string _animation;

        public void Set(CharacterInstance unit, string animation)
        {
            _unit = unit;
            _animation = animation;
        }

        public void Clear()
        {
            _unit = null;
            _animation = null;
        }

        public bool TryGet(CharacterInstance unit, out string animation)
        {
            // The animation is written out even when the answer is false, so callers must check
            // the result before using it.
            animation = _animation;
            return _unit != null && _unit == unit && !string.IsNullOrEmpty(_animation);
        }
    }
}
