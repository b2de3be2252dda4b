/*
 * Declares two enums: whether a modifier applies to the user or its target, and the modifier's
 * kind.
 */
using UnityEngine;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions {
    internal enum EModifierTarget {
        Self,
        Target,
    }
    internal enum EModifiersType {
        Mission,
        Action,
        Turn,
        AttackReceived = 3,
        /// <summary>
        /// Set explicitly to 5, so no member has the value 4.
        /// </summary>
        Attack = 5,
    }
}
