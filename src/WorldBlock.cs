using UnityEngine;

/// <summary>
/// One block of the park grid: its ground texture (path or grass), the fence painted on it, the
/// entity standing on it, and whether its land plot is owned (unlocked).
/// </summary>
public class WorldBlock
{
	private readonly World world;
	private readonly int x;
	private readonly int y;

	private ParkConstants.TileTextureType tileTextureType = ParkConstants.TileTextureType.Grass;
	private int fenceType = Fence.NO_FENCE;
	private bool locked;
	private ParkEntity parkEntity;

	public WorldBlock(World world, int x, int y)
	{
		this.world = world;
		this.x = x;
		this.y = y;
	}

	public int X
	{
		get { return x; }
	}

	public int Y
	{
		get { return y; }
	}

	public Point GridPosition
	{
		get { return new Point(x, y); }
	}

	/// <summary>
	/// The centre of the block in world space, on the ground.
	/// </summary>
	public Vector3 WorldPosition
	{
		get { return world.GridToWorldPosition(x, y); }
	}

	/// <summary>
	/// The entity standing on the block, or null.
	/// </summary>
	public ParkEntity ParkEntity
	{
		get { return parkEntity; }
		set { parkEntity = value; }
	}

	/// <summary>
	/// An entity or a fence blocks the block; otherwise a path tile is a path and the rest is free.
	/// </summary>
	public WorldBlockStatus Status
	{
		get
		{
			if (parkEntity != null || HasFence())
			{
				return WorldBlockStatus.Blocked;
			}
			return tileTextureType == ParkConstants.TileTextureType.Path ? WorldBlockStatus.Path : WorldBlockStatus.Free;
		}
	}

	public void Lock()
	{
		locked = true;
	}

	public void Unlock()
	{
		locked = false;
	}

	public bool IsLocked()
	{
		return locked;
	}

	/// <summary>
	/// True when one of the four blocks beside this one is owned.
	/// </summary>
	public bool HasAnUnlockedNeighbor()
	{
		return IsUnlockedBlock(x + 1, y) || IsUnlockedBlock(x - 1, y) || IsUnlockedBlock(x, y + 1) || IsUnlockedBlock(x, y - 1);
	}

	private bool IsUnlockedBlock(int bx, int by)
	{
		WorldBlock block = world.GetBlock(bx, by);
		return block != null && !block.IsLocked();
	}

	/// <summary>
	/// Ground can be painted only on owned land with nothing standing on it.
	/// </summary>
	public bool CanPlacePathOn()
	{
		return !locked && parkEntity == null;
	}

	public ParkConstants.TileTextureType GetTileTextureType()
	{
		return tileTextureType;
	}

	public void SetTileTextureType(ParkConstants.TileTextureType textureType)
	{
		tileTextureType = textureType;
	}

	public bool HasFence()
	{
		return fenceType != Fence.NO_FENCE;
	}

	public int GetFenceType()
	{
		return fenceType;
	}

	public void SetFenceType(int fenceID)
	{
		fenceType = fenceID;
	}

	public bool IsPath()
	{
		return tileTextureType == ParkConstants.TileTextureType.Path && !HasFence() && parkEntity == null;
	}
}
