// Stand-in for the studio's toolkit (Rentetor.Tools.ValueTarget): components that receive a value
// to show (a toggle, a number). The stand-in keeps the last value it was given.
using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    public abstract class ValueTarget<T> : MonoBehaviour
    {
        public T Value { get; private set; }

        public virtual void SetValue(T value) => Value = value;
    }

    public class BoolTarget : ValueTarget<bool> { }

    public class IntTarget : ValueTarget<int> { }

    public static class ValueTargetExtensions
    {
        public static void SafeSetValue<T>(this ValueTarget<T> target, T value)
        {
            if (target.IsNotNull()) target.SetValue(value);
        }
    }
}
