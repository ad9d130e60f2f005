using System.Collections.Generic;

/// <summary>
/// The bricks an entity is made of (visitors, cash, breakdowns, influence...), one of each kind.
/// </summary>
public class ParkEntityConstruction
{
	private readonly List<Brick> bricks = new List<Brick>();

	public void AddBrick(Brick brick)
	{
		bricks.Add(brick);
	}

	/// <summary>
	/// The entity's brick of that kind, or null when it has none.
	/// </summary>
	public T GetBrick<T>() where T : Brick
	{
		for (int i = 0; i < bricks.Count; i++)
		{
			T brick = bricks[i] as T;
			if (brick != null)
			{
				return brick;
			}
		}
		return null;
	}

	/// <summary>
	/// Every brick reads its part of the entity's save.
	/// </summary>
	public void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
	{
		for (int i = 0; i < bricks.Count; i++)
		{
			bricks[i].LoadDatafromSaveData(peSaveData);
		}
	}
}
