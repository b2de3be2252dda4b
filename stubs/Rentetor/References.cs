// Stand-in for the studio's toolkit (Rentetor.Tools.References): an asset that holds a reference to
// a runtime object, so that assets which cannot point at scene objects share it.
using UnityEngine;

namespace Rentetor.Tools.References
{
    public abstract class ObjectReference<T> : ScriptableObject where T : class
    {
        private T _object;

        public T Object => _object;

        public void SetObject(T value) => _object = value;
    }
}
