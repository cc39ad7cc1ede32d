// Stand-in for Unity Addressables (the game's content catalogue): InstantiateAsync(key) clones the prefab that
// the host registered under that key, ReleaseInstance destroys the instance.
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public AsyncOperationHandle(T result) => Task = System.Threading.Tasks.Task.FromResult(result);
        public Task<T> Task { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, GameObject> _prefabs = new Dictionary<object, GameObject>();

        /// <summary>Stand-in call for the host: the content catalogue holds this prefab under this key.</summary>
        public static void Register(object key, GameObject prefab) => _prefabs[key] = prefab;

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key)
            => new AsyncOperationHandle<GameObject>(_prefabs.TryGetValue(key, out var prefab) && prefab != null ? Object.Instantiate(prefab) : null);

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null) return false;
            Object.Destroy(instance);
            return true;
        }
    }
}
