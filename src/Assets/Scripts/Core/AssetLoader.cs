/*
 * Instantiates an addressable prefab by id and returns one of its components. If the prefab lacks
 * that component, the instance is released again, so callers get null both for a missing asset and
 * for a wrong type.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Loads instances of the game's content by asset id.
public static class AssetLoader
{
    public static async Task<T> LoadWithType<T>(string assetId) where T : Component
    {
        var instance = await Addressables.InstantiateAsync(assetId).Task;
        if (instance == null) return null;

        var component = instance.GetComponent<T>();
        if (component == null) Unload(instance);
        return component;
    }

    public static void Unload(GameObject instance)
    {
        if (instance != null) Addressables.ReleaseInstance(instance);
    }
}
