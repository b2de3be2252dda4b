/*
 * Serializable settings for a move: a duration in frames plus two curve references, one for
 * vertical offset.
 */
using System;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions.Move {
    [Serializable]
    public struct SMoveTarget {
        public int durationInFrames;
        public Values.CurveValueRef verticalOffsetCurve;
        public Values.CurveValueRef curve;
    }
}
