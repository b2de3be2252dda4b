using System;
using UnityEngine;

namespace Rentetor.MetalSlug
{
    /// <summary>
    /// Values that assets share: a reference is either a constant written in place or a shared
    /// value asset, so tuning the asset changes every user at once.
    /// </summary>
    public static class Values
    {
        public abstract class Value<T> : RentetorScriptableObject
        {
            [SerializeField] private T _value;

            public T GetValue => _value;
        }

        public abstract class ValueRef<T, TValue> where TValue : Value<T>
        {
            [SerializeField] private bool _useConstant = true;
            [SerializeField] private T _constant;
            [SerializeField] private TValue _variable;

            /// <summary>The constant, or the shared asset's value when the reference uses one.</summary>
            public T GetValue => _useConstant || _variable == null ? _constant : _variable.GetValue;
        }

        [CreateAssetMenu(fileName = "IntValue", menuName = "MetalSlug/Values/IntValue")]
        public class IntValue : Value<int> { }

        [CreateAssetMenu(fileName = "CurveValue", menuName = "MetalSlug/Values/CurveValue")]
        public class CurveValue : Value<AnimationCurve> { }

        [Serializable]
        public class IntValueRef : ValueRef<int, IntValue> { }

        [Serializable]
        public class CurveValueRef : ValueRef<AnimationCurve, CurveValue>
        {
            /// <summary>The curve, where the toolkit's tweens take one.</summary>
            public static implicit operator AnimationCurve(CurveValueRef curve) => curve?.GetValue;
        }
    }
}
