// Stand-in for Unity Addressables: loads are answered at once by the resolver that the game
// stand-in installs (key and wanted type in, asset or null out).
using System;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        internal static Func<object, Type, object> resolver;
        public static ResourceManagement.AsyncOperations.AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new ResourceManagement.AsyncOperations.AsyncOperationHandle<T> { Result = resolver?.Invoke(key, typeof(T)) is T t ? t : default };
    }

    [Serializable]
    public class AssetReference
    {
        public string assetGuid;
        public object RuntimeKey => assetGuid;
        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(assetGuid);
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public TObject Result { get; internal set; }
        public TObject WaitForCompletion() => Result;
    }
}
