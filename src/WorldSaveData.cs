using System;
using Evrivik.RCTM.SaveManager;

/// <summary>
/// The save of the park's ground: the texture and the fence of every block, row by row.
/// </summary>
[Serializable]
public class WorldSaveData : SaveData<World, WorldSaveData>
{
	public int worldSize;
	public int[] tileTextureTypes = new int[0];
	public int[] fenceTypes = new int[0];

	protected override void FillSaveDataObject(World owner)
	{
		worldSize = owner.WorldSize;
		tileTextureTypes = new int[worldSize * worldSize];
		fenceTypes = new int[worldSize * worldSize];
		for (int y = 0; y < worldSize; y++)
		{
			for (int x = 0; x < worldSize; x++)
			{
				WorldBlock block = owner.GetBlock(x, y);
				tileTextureTypes[y * worldSize + x] = (int)block.GetTileTextureType();
				fenceTypes[y * worldSize + x] = block.GetFenceType();
			}
		}
	}

	/// <summary>
	/// Paints the world's blocks as saved.
	/// </summary>
	public void ApplyTo(World world)
	{
		int count = worldSize * worldSize;
		for (int i = 0; i < count; i++)
		{
			WorldBlock block = world.GetBlock(i % worldSize, i / worldSize);
			if (block == null)
			{
				continue;
			}
			if (tileTextureTypes != null && i < tileTextureTypes.Length)
			{
				block.SetTileTextureType((ParkConstants.TileTextureType)tileTextureTypes[i]);
			}
			if (fenceTypes != null && i < fenceTypes.Length)
			{
				block.SetFenceType(fenceTypes[i]);
			}
		}
	}
}
