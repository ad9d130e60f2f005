using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;

/// <summary>
/// The park's grid of blocks (WorldSize by WorldSize, 10 world units each, centred on the origin):
/// which entity stands where, the ground painted on each block (path or grass), fences, and which
/// path blocks are reached from the park entrance. The entrance stands just below row 0, across
/// the columns around the middle. The park's land is the rectangle that the land plots span; the
/// blocks around it belong to no park and stay locked.
/// </summary>
public class World
{
	private const int DEFAULT_WORLD_SIZE = 58;

	/// <summary>
	/// The entrance gives onto row 0, across this many columns each side of the middle.
	/// </summary>
	private const int ENTRANCE_HALF_WIDTH = 4;

	/// <summary>
	/// A new park starts with a path this many blocks long from the entrance, two blocks wide: the
	/// middle column and the next to its right, a tile away from the spot left of the middle where
	/// the first tutorial has the merry-go-round built, so that its path step has a path to paint.
	/// </summary>
	private const int STARTING_PATH_LENGTH = 4;

	public bool coverageIsDirty = false;

	private readonly WorldGround worldGround;
	private WorldBlock[,] blocks;
	private int worldSize;
	private bool hasUnsavedChanges = false;

	private readonly HashSet<WorldBlock> pathsConnectedToEntrance = new HashSet<WorldBlock>();

	public World(WorldGround worldGround)
	{
		this.worldGround = worldGround;
	}

	/// <summary>
	/// The side of the grid in blocks: the park table's level width.
	/// </summary>
	public int WorldSize
	{
		get
		{
			if (blocks != null)
			{
				return worldSize;
			}
			return ParkDatabase.levelWidth > 0 ? ParkDatabase.levelWidth : DEFAULT_WORLD_SIZE;
		}
	}

	public WorldBlock this[int x, int y]
	{
		get { return GetBlock(x, y); }
	}

	/// <summary>
	/// The block at a grid cell, or null outside the grid.
	/// </summary>
	public WorldBlock GetBlock(int x, int y)
	{
		EnsureBlocks();
		if (x < 0 || y < 0 || x >= worldSize || y >= worldSize)
		{
			return null;
		}
		return blocks[x, y];
	}

	private void EnsureBlocks()
	{
		if (blocks != null)
		{
			return;
		}
		worldSize = WorldSize;
		blocks = new WorldBlock[worldSize, worldSize];
		int minX, minY, maxX, maxY;
		GetParkArea(out minX, out minY, out maxX, out maxY);
		for (int x = 0; x < worldSize; x++)
		{
			for (int y = 0; y < worldSize; y++)
			{
				blocks[x, y] = new WorldBlock(this, x, y);
				if (x < minX || x > maxX || y < minY || y > maxY)
				{
					blocks[x, y].Lock();
				}
			}
		}
	}

	/// <summary>
	/// The grid cells of the park's land: the rectangle that the land plots span. The part of it
	/// in no plot is the starting land.
	/// </summary>
	private static void GetParkArea(out int minX, out int minY, out int maxX, out int maxY)
	{
		minX = minY = int.MaxValue;
		maxX = maxY = int.MinValue;
		for (int i = 0; i < ParkDatabase.parkExpansions.Count; i++)
		{
			ParkExpansionData plot = ParkDatabase.parkExpansions[i];
			minX = Mathf.Min(minX, plot.bottomLeftXIndex);
			minY = Mathf.Min(minY, plot.bottomLeftYIndex);
			maxX = Mathf.Max(maxX, plot.topRightXIndex);
			maxY = Mathf.Max(maxY, plot.topRightYIndex);
		}
	}

	/// <summary>
	/// Makes the blocks, paints them from the saved world (or lays the starting path of a new
	/// park), finds the paths reached from the entrance and builds the ground.
	/// </summary>
	public void InitializeParkTilesAndProps()
	{
		EnsureBlocks();

		WorldSaveData saveData = WorldSaveData.LoadSaveData();
		if (saveData != null && saveData.worldSize == worldSize)
		{
			saveData.ApplyTo(this);
		}
		else
		{
			int middle = worldSize / 2;
			for (int y = 0; y < STARTING_PATH_LENGTH && y < worldSize; y++)
			{
				blocks[middle + 1, y].SetTileTextureType(ParkConstants.TileTextureType.Path);
				blocks[middle, y].SetTileTextureType(ParkConstants.TileTextureType.Path);
			}
		}

		RecalculatePathsConnectedToEntrance();
		worldGround.BuildGround(this);
		PlacePathProps();
	}

	public void SaveWorld()
	{
		if (blocks == null)
		{
			return;
		}
		WorldSaveData.CreateSaveDataObject(this).Save();
		hasUnsavedChanges = false;
	}

	public void Dispose()
	{
		pathsConnectedToEntrance.Clear();
		blocks = null;
	}

	#region Positions

	/// <summary>
	/// The centre of a grid cell in world space, on the ground.
	/// </summary>
	public Vector3 GridToWorldPosition(int x, int y)
	{
		int size = WorldSize;
		return new Vector3((x - size / 2) * Tile.width + Tile.width / 2f, 0f, (y - size / 2) * Tile.width + Tile.width / 2f);
	}

	/// <summary>
	/// The grid cell under a world position, the same rounding the editor uses.
	/// </summary>
	public Point WorldToGridPosition(Vector3 position)
	{
		int size = WorldSize;
		return new Point(
			(int)Mathf.Round((position.x - Tile.width / 2f) / Tile.width + size / 2),
			(int)Mathf.Round((position.z - Tile.width / 2f) / Tile.width) + size / 2);
	}

	/// <summary>
	/// The block under a world position, or null outside the grid.
	/// </summary>
	public WorldBlock GetBlockAtPosition(Vector3 position)
	{
		Point point = WorldToGridPosition(position);
		return GetBlock(point.x, point.y);
	}

	/// <summary>
	/// The ground of the park's land, which entities and the camera keep within.
	/// </summary>
	public WorldBounds GetWorldBounds()
	{
		int minX, minY, maxX, maxY;
		GetParkArea(out minX, out minY, out maxX, out maxY);
		int half = WorldSize / 2;
		return new WorldBounds((minX - half) * Tile.width, (maxX + 1 - half) * Tile.width, (minY - half) * Tile.width, (maxY + 1 - half) * Tile.width);
	}

	#endregion

	#region Entities

	/// <summary>
	/// Whether an entity's footprint fits with its lowest corner at gridPosition. Each cell of the
	/// footprint is reported in availableTiles[column][row]: inside the grid, on owned land, not on
	/// a path or a fence, and free of other entities (the entity's own cells count as free).
	/// </summary>
	public bool AreTilesAvailable(ParkEntity parkEntity, Point gridPosition, out bool[][] availableTiles)
	{
		Point size = parkEntity.GetCurrentSizing();
		availableTiles = new bool[size.x][];
		bool allAvailable = true;
		for (int i = 0; i < size.x; i++)
		{
			availableTiles[i] = new bool[size.y];
			for (int j = 0; j < size.y; j++)
			{
				WorldBlock block = GetBlock(gridPosition.x + i, gridPosition.y + j);
				bool available = block != null
					&& !block.IsLocked()
					&& (block.ParkEntity == null || block.ParkEntity == parkEntity)
					&& !block.HasFence()
					&& block.GetTileTextureType() != ParkConstants.TileTextureType.Path;
				availableTiles[i][j] = available;
				allAvailable &= available;
			}
		}
		return allAvailable;
	}

	/// <summary>
	/// Puts the entity on the blocks of its current footprint from gridPosition, which becomes its
	/// position in the grid.
	/// </summary>
	public void AddParkEntity(Point gridPosition, ParkEntity parkEntity)
	{
		Point size = parkEntity.GetCurrentSizing();
		for (int i = 0; i < size.x; i++)
		{
			for (int j = 0; j < size.y; j++)
			{
				WorldBlock block = GetBlock(gridPosition.x + i, gridPosition.y + j);
				if (block != null)
				{
					block.ParkEntity = parkEntity;
				}
			}
		}
		parkEntity.PositionInGrid = gridPosition;
		coverageIsDirty = true;
	}

	/// <summary>
	/// Takes the entity off the blocks of the footprint it had at that position and rotation.
	/// </summary>
	public void RemoveParkEntity(Point gridPosition, ParkConstants.RotationAngleMultiplier rotation, ParkEntity parkEntity)
	{
		Point size = parkEntity.GetSizing(rotation);
		for (int i = 0; i < size.x; i++)
		{
			for (int j = 0; j < size.y; j++)
			{
				WorldBlock block = GetBlock(gridPosition.x + i, gridPosition.y + j);
				if (block != null && block.ParkEntity == parkEntity)
				{
					block.ParkEntity = null;
				}
			}
		}
		coverageIsDirty = true;
	}

	/// <summary>
	/// The entity on a grid cell, or null.
	/// </summary>
	public ParkEntity CheckTile(Point gridPosition)
	{
		WorldBlock block = GetBlock(gridPosition.x, gridPosition.y);
		return block != null ? block.ParkEntity : null;
	}

	#endregion

	#region Ground, paths and fences

	/// <summary>
	/// Paints the ground of the block under a position. Locked land, blocks with an entity or a
	/// fence, and blocks already of that texture are left alone. The paths the entrance reaches
	/// are found again at once, so a ride is seen connected while the path is still being painted.
	/// </summary>
	public void SetBlockTileType(Vector3 position, ParkConstants.TileTextureType textureType)
	{
		WorldBlock block = GetBlockAtPosition(position);
		if (block == null || !block.CanPlacePathOn() || block.HasFence() || block.GetTileTextureType() == textureType)
		{
			return;
		}
		block.SetTileTextureType(textureType);
		worldGround.UpdateBlock(this, block);
		hasUnsavedChanges = true;
		RecalculatePathsConnectedToEntrance();
	}

	/// <summary>
	/// Paints a fence (or, with Fence.NO_FENCE, erases it) on the block under a position. Locked
	/// land and blocks with an entity are left alone.
	/// </summary>
	public void SetFenceType(Vector3 position, int fenceID)
	{
		WorldBlock block = GetBlockAtPosition(position);
		if (block == null || !block.CanPlacePathOn() || block.GetFenceType() == fenceID)
		{
			return;
		}
		block.SetFenceType(fenceID);
		worldGround.UpdateBlock(this, block);
		hasUnsavedChanges = true;
	}

	/// <summary>
	/// Refreshes the props along the paths (their lamps and benches) after paths changed.
	/// </summary>
	public void PlacePathProps()
	{
		worldGround.PlacePathProps(this);
	}

	public void SetPropsVisibility(bool visible)
	{
		worldGround.SetPropsVisibility(visible);
	}

	/// <summary>
	/// After painting: finds again which paths the entrance reaches. When the ground changed since
	/// the last save, the world is announced as changed, which saves it.
	/// </summary>
	public void UpdatePathFindingBlocks(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths)
	{
		RecalculatePathsConnectedToEntrance();
		coverageIsDirty = true;

		if (hasUnsavedChanges)
		{
			EventSystem.Dispatch(TerraformEditorEvent.WorldChanged);
		}
	}

	/// <summary>
	/// True when the block is a path reached from the entrance.
	/// </summary>
	public bool IsPathConnectedToEntrance(WorldBlock block)
	{
		return block != null && pathsConnectedToEntrance.Contains(block);
	}

	/// <summary>
	/// True when a path reached from the entrance runs beside the footprint of an entity.
	/// </summary>
	public bool IsFootprintConnectedToEntrance(Point gridPosition, Point size)
	{
		for (int i = 0; i < size.x; i++)
		{
			if (IsPathConnectedToEntrance(GetBlock(gridPosition.x + i, gridPosition.y - 1))
				|| IsPathConnectedToEntrance(GetBlock(gridPosition.x + i, gridPosition.y + size.y)))
			{
				return true;
			}
		}
		for (int j = 0; j < size.y; j++)
		{
			if (IsPathConnectedToEntrance(GetBlock(gridPosition.x - 1, gridPosition.y + j))
				|| IsPathConnectedToEntrance(GetBlock(gridPosition.x + size.x, gridPosition.y + j)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The path blocks of row 0 in front of the entrance, and every path block joined to them.
	/// </summary>
	private void RecalculatePathsConnectedToEntrance()
	{
		pathsConnectedToEntrance.Clear();
		if (blocks == null)
		{
			return;
		}

		Queue<WorldBlock> toVisit = new Queue<WorldBlock>();
		int middle = worldSize / 2;
		for (int x = middle - ENTRANCE_HALF_WIDTH; x <= middle + ENTRANCE_HALF_WIDTH; x++)
		{
			WorldBlock block = GetBlock(x, 0);
			if (block != null && block.IsPath() && !block.IsLocked() && pathsConnectedToEntrance.Add(block))
			{
				toVisit.Enqueue(block);
			}
		}

		while (toVisit.Count > 0)
		{
			WorldBlock block = toVisit.Dequeue();
			VisitNeighbor(block.X + 1, block.Y, toVisit);
			VisitNeighbor(block.X - 1, block.Y, toVisit);
			VisitNeighbor(block.X, block.Y + 1, toVisit);
			VisitNeighbor(block.X, block.Y - 1, toVisit);
		}
	}

	private void VisitNeighbor(int x, int y, Queue<WorldBlock> toVisit)
	{
		WorldBlock block = GetBlock(x, y);
		if (block != null && block.IsPath() && !block.IsLocked() && pathsConnectedToEntrance.Add(block))
		{
			toVisit.Enqueue(block);
		}
	}

	#endregion
}
