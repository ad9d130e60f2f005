using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The park's ground as the scene shows it: one combined ground (the texture of every block, path
/// or grass), a fence object on each fenced block and the props along the paths. The combined
/// ground is rebuilt from the blocks' textures when it is marked changed.
/// </summary>
public class WorldGround
{
	private const string GROUND_OBJECT_NAME = "WorldGround";
	private const string GROUND_TAG = "ParkTileMeshCombiner";
	private const string FENCES_OBJECT_NAME = "Fences";
	private const string PATH_PROPS_OBJECT_NAME = "PathProps";
	private const string PATH_PROP_PREFAB_PATH = "Environment/PathProp";

	/// <summary>
	/// One prop every this many path blocks along each row and column.
	/// </summary>
	private const int PATH_PROP_SPACING = 3;

	private GameObject groundObject;
	private GameObject fencesParent;
	private GameObject pathPropsParent;

	private ParkConstants.TileTextureType[,] combinedTiles;
	private bool combinedMeshDirty = false;
	private int combinedPathBlockCount = 0;

	private readonly Dictionary<WorldBlock, GameObject> fenceObjects = new Dictionary<WorldBlock, GameObject>();
	private readonly Dictionary<WorldBlock, GameObject> pathProps = new Dictionary<WorldBlock, GameObject>();

	private World world;

	public WorldGround()
	{
	}

	/// <summary>
	/// Makes the ground objects for every block of the world.
	/// </summary>
	public void BuildGround(World world)
	{
		this.world = world;
		groundObject = new GameObject(GROUND_OBJECT_NAME);
		groundObject.tag = GROUND_TAG;
		fencesParent = new GameObject(FENCES_OBJECT_NAME);
		fencesParent.transform.SetParent(groundObject.transform);
		pathPropsParent = new GameObject(PATH_PROPS_OBJECT_NAME);
		pathPropsParent.transform.SetParent(groundObject.transform);

		int size = world.WorldSize;
		combinedTiles = new ParkConstants.TileTextureType[size, size];
		for (int x = 0; x < size; x++)
		{
			for (int y = 0; y < size; y++)
			{
				UpdateBlock(world, world.GetBlock(x, y));
			}
		}
		UpdateCombinedGroundMesh();
	}

	/// <summary>
	/// Shows a block's new texture and fence. The combined ground is rebuilt later, in
	/// UpdateCombinedGroundMesh.
	/// </summary>
	public void UpdateBlock(World world, WorldBlock block)
	{
		if (block == null || groundObject == null)
		{
			return;
		}
		combinedMeshDirty = true;

		GameObject fenceObject;
		fenceObjects.TryGetValue(block, out fenceObject);
		int fenceType = block.GetFenceType();
		if (fenceObject != null && (!block.HasFence() || fenceObject.name != FenceObjectName(fenceType)))
		{
			Object.Destroy(fenceObject);
			fenceObjects.Remove(block);
			fenceObject = null;
		}
		if (fenceObject == null && block.HasFence())
		{
			GameObject prefab = FenceResourceManager.IsActive() ? FenceResourceManager.Instance.GetFencePrefab(fenceType) : null;
			fenceObject = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
			fenceObject.name = FenceObjectName(fenceType);
			fenceObject.transform.SetParent(fencesParent.transform);
			fenceObject.transform.position = block.WorldPosition;
			fenceObjects[block] = fenceObject;
		}
	}

	private static string FenceObjectName(int fenceType)
	{
		return "Fence_" + fenceType;
	}

	/// <summary>
	/// Rebuilds the combined ground from the blocks' textures, when something changed.
	/// </summary>
	public void UpdateCombinedGroundMesh()
	{
		if (world == null || combinedTiles == null || !combinedMeshDirty)
		{
			return;
		}
		int size = combinedTiles.GetLength(0);
		int pathCount = 0;
		for (int x = 0; x < size; x++)
		{
			for (int y = 0; y < size; y++)
			{
				WorldBlock block = world.GetBlock(x, y);
				if (block == null)
				{
					continue;
				}
				combinedTiles[x, y] = block.GetTileTextureType();
				if (combinedTiles[x, y] == ParkConstants.TileTextureType.Path)
				{
					pathCount++;
				}
			}
		}
		combinedPathBlockCount = pathCount;
		combinedMeshDirty = false;
	}

	/// <summary>
	/// Puts a prop on every few path blocks that border grass, and takes props off blocks that are
	/// no longer such paths.
	/// </summary>
	public void PlacePathProps(World world)
	{
		if (pathPropsParent == null)
		{
			return;
		}
		UpdateCombinedGroundMesh();

		foreach (KeyValuePair<WorldBlock, GameObject> pair in new List<KeyValuePair<WorldBlock, GameObject>>(pathProps))
		{
			if (!ShouldHavePathProp(world, pair.Key))
			{
				Object.Destroy(pair.Value);
				pathProps.Remove(pair.Key);
			}
		}

		int size = world.WorldSize;
		for (int x = 0; x < size; x++)
		{
			for (int y = 0; y < size; y++)
			{
				WorldBlock block = world.GetBlock(x, y);
				if (!pathProps.ContainsKey(block) && ShouldHavePathProp(world, block))
				{
					GameObject prefab = Resources.Load<GameObject>(PATH_PROP_PREFAB_PATH);
					GameObject prop = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
					prop.name = PATH_PROPS_OBJECT_NAME + "_" + x + "_" + y;
					prop.transform.SetParent(pathPropsParent.transform);
					prop.transform.position = block.WorldPosition;
					pathProps[block] = prop;
				}
			}
		}
	}

	private static bool ShouldHavePathProp(World world, WorldBlock block)
	{
		if (block == null || !block.IsPath() || (block.X + block.Y) % PATH_PROP_SPACING != 0)
		{
			return false;
		}
		return IsGrass(world.GetBlock(block.X + 1, block.Y)) || IsGrass(world.GetBlock(block.X - 1, block.Y))
			|| IsGrass(world.GetBlock(block.X, block.Y + 1)) || IsGrass(world.GetBlock(block.X, block.Y - 1));
	}

	private static bool IsGrass(WorldBlock block)
	{
		return block != null && block.GetTileTextureType() == ParkConstants.TileTextureType.Grass && block.ParkEntity == null;
	}

	public void SetPropsVisibility(bool visible)
	{
		if (pathPropsParent != null)
		{
			pathPropsParent.SetActive(visible);
		}
	}

	public void Dispose()
	{
		fenceObjects.Clear();
		pathProps.Clear();
		if (groundObject != null)
		{
			Object.Destroy(groundObject);
			groundObject = null;
		}
		world = null;
		combinedTiles = null;
	}
}
