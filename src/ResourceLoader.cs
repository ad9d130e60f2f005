using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Copper.Utils;

/// <summary>
/// Loads the prefabs that are not under Resources from the game's asset bundles, one bundle per
/// prefab, named after it. The bundles can be read once RegisterResources has run (when the park
/// loads). A load is asynchronous: the callback gets its parameter back with the prefab on a
/// later frame, or with null when the prefab cannot be loaded. A loaded bundle is kept for the
/// next request until it is unloaded.
/// </summary>
public static class ResourceLoader
{
	private static bool resourcesRegistered;
	private static readonly Dictionary<string, GameObject> loadedBundles = new Dictionary<string, GameObject>();

	/// <summary>
	/// Makes the asset bundles readable.
	/// </summary>
	public static void RegisterResources()
	{
		resourcesRegistered = true;
	}

	public static void GetPrefabFromAsset(string assetName, object callbackParameter, Action<object, GameObject> callback)
	{
		CoroutineRunner.RunCoroutine(LoadPrefab(assetName, callbackParameter, callback));
	}

	private static IEnumerator LoadPrefab(string assetName, object callbackParameter, Action<object, GameObject> callback)
	{
		yield return null;

		GameObject prefab = null;
		if (!resourcesRegistered)
		{
			Debug.LogError("ResourceLoader: asset bundles are not registered yet, cannot load " + assetName);
		}
		else if (string.IsNullOrEmpty(assetName))
		{
			Debug.LogError("ResourceLoader: no asset name given");
		}
		else if (!loadedBundles.TryGetValue(assetName, out prefab) || prefab == null)
		{
			// A bundle holds its prefab as the engine gives prefabs here.
			prefab = Resources.Load<GameObject>(assetName);
			if (prefab != null)
			{
				loadedBundles[assetName] = prefab;
			}
			else
			{
				Debug.LogError("ResourceLoader: no asset bundle holds " + assetName);
			}
		}

		if (callback != null)
		{
			callback(callbackParameter, prefab);
		}
	}

	/// <summary>
	/// Forgets a loaded bundle; with unloadAllLoadedObjects its prefab is unloaded too. Objects
	/// made from it stay.
	/// </summary>
	public static void UnloadAssetBundle(string assetName, bool unloadAllLoadedObjects = true)
	{
		if (string.IsNullOrEmpty(assetName))
		{
			return;
		}
		GameObject prefab;
		if (loadedBundles.TryGetValue(assetName, out prefab))
		{
			loadedBundles.Remove(assetName);
			if (unloadAllLoadedObjects && prefab != null)
			{
				Resources.UnloadAsset(prefab);
			}
		}
	}
}
