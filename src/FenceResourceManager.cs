using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Copper.Utils;

/// <summary>
/// Loads the fence prefabs once per park: the fences players paint on blocks (by fence id) and the
/// fence pieces and posts that border the owned land. Loading runs over frames; the park waits for
/// AreAllFencesLoaded before laying its ground.
/// </summary>
public class FenceResourceManager
{
	public const int FENCE_TYPE_COUNT = 4;

	private const string FENCE_PREFAB_PATH = "Environment/Fences/Fence_";
	private const string PARK_FENCE_PREFAB_PATH = "Environment/Fences/ParkFence";
	private const string PARK_FENCE_CONNECTOR_PREFAB_PATH = "Environment/Fences/ParkFenceConnector";

	private static FenceResourceManager instance;

	private readonly Dictionary<int, GameObject> fencePrefabs = new Dictionary<int, GameObject>();
	private GameObject parkFencePrefab;
	private GameObject parkFenceConnectorPrefab;
	private bool allFencesLoaded = false;
	private IEnumerator loadingCoroutine;

	public static FenceResourceManager Instance
	{
		get { return instance; }
	}

	public static bool IsActive()
	{
		return instance != null;
	}

	/// <summary>
	/// Makes the instance and starts loading the prefabs.
	/// </summary>
	public static void InitializeInstance()
	{
		if (instance != null)
		{
			return;
		}
		instance = new FenceResourceManager();
		instance.loadingCoroutine = instance.LoadFences();
		CoroutineRunner.RunCoroutine(instance.loadingCoroutine);
	}

	public static void Dispose()
	{
		if (instance == null)
		{
			return;
		}
		if (instance.loadingCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(instance.loadingCoroutine);
		}
		instance.fencePrefabs.Clear();
		instance = null;
	}

	private IEnumerator LoadFences()
	{
		parkFencePrefab = Resources.Load<GameObject>(PARK_FENCE_PREFAB_PATH);
		parkFenceConnectorPrefab = Resources.Load<GameObject>(PARK_FENCE_CONNECTOR_PREFAB_PATH);
		yield return null;

		for (int fenceID = 0; fenceID < FENCE_TYPE_COUNT; fenceID++)
		{
			fencePrefabs[fenceID] = Resources.Load<GameObject>(FENCE_PREFAB_PATH + fenceID);
			yield return null;
		}

		allFencesLoaded = true;
		loadingCoroutine = null;
	}

	public bool AreAllFencesLoaded()
	{
		return allFencesLoaded;
	}

	/// <summary>
	/// The prefab of a painted fence, or null for an unknown id.
	/// </summary>
	public GameObject GetFencePrefab(int fenceID)
	{
		GameObject prefab;
		return fencePrefabs.TryGetValue(fenceID, out prefab) ? prefab : null;
	}

	public GameObject GetParkFencePrefab()
	{
		return parkFencePrefab;
	}

	public GameObject GetParkFenceConnectorPrefab()
	{
		return parkFenceConnectorPrefab;
	}
}
