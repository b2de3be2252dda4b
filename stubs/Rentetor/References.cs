// Stand-in for the studio's toolkit (Rentetor.Tools.References): an asset that points at one
// runtime object, shared by every component that holds the asset.
namespace Rentetor.Tools.References
{
    public abstract class ObjectReference<T> : RentetorScriptableObject
    {
        private T _object;

        public T Object => _object;
        public bool HasValue => _object.IsNotNull();
        public void SetObject(T value) => _object = value;
    }
}

namespace Rentetor
{
    public static class ReferenceExtensions
    {
        /// <summary>The object pointed at, or default when the reference itself is missing.</summary>
        public static T SafeGetObject<T>(this Tools.References.ObjectReference<T> reference)
            => reference.IsNull() ? default : reference.Object;
    }
}
