// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets) and its resource manager's
// operation handle (UnityEngine.ResourceManagement.AsyncOperations). Nothing is loaded from disk:
// an asset reference holds its asset, its runtime key is that asset, and a load or an
// instantiation is done at once and hands back the object. Releases are counted.
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>A done operation; yielding it waits for nothing.</summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        public AsyncOperationHandle(TObject result) => Result = result;

        public TObject Result { get; }

        /// <summary>Blocks until the load is done (it is, at once) and hands back its result.</summary>
        public TObject WaitForCompletion() => Result;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => false;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public class AssetReference
    {
        private readonly Object _asset;

        public AssetReference(Object asset) => _asset = asset;

        /// <summary>The key the asset loads by: the asset itself.</summary>
        public object RuntimeKey => _asset;

        public AsyncOperationHandle<GameObject> InstantiateAsync() => Addressables.InstantiateAsync(RuntimeKey);
    }

    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(GameObject asset) : base(asset) { }
    }

    /// <summary>A sprite of an atlas.</summary>
    public class AssetReferenceAtlasedSprite : AssetReference
    {
        public AssetReferenceAtlasedSprite(Sprite asset) : base(asset) { }
    }

    public static class Addressables
    {
        public static int ReleasedCount { get; private set; }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new AsyncOperationHandle<T>(key is T asset ? asset : default);

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key)
        {
            if (key is AssetReference reference) key = reference.RuntimeKey;
            return new AsyncOperationHandle<GameObject>(key is GameObject prefab ? Object.Instantiate(prefab) : null);
        }

        public static void Release<T>(AsyncOperationHandle<T> handle) => ReleasedCount++;

        public static void ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            ReleasedCount++;
            if (handle.Result != null) Object.Destroy(handle.Result);
        }
    }
}
