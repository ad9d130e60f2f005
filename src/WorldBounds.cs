using UnityEngine;

/// <summary>
/// The ground rectangle of the park in world space (x and z), which entities are kept within and
/// the camera's focus is held to.
/// </summary>
public class WorldBounds
{
	public readonly float minX;
	public readonly float maxX;
	public readonly float minZ;
	public readonly float maxZ;

	public WorldBounds(float minX, float maxX, float minZ, float maxZ)
	{
		this.minX = minX;
		this.maxX = maxX;
		this.minZ = minZ;
		this.maxZ = maxZ;
	}

	/// <summary>
	/// The position clamped so that the whole footprint of the entity centred there stays inside.
	/// </summary>
	public Vector3 ClampParkEntity(Vector3 position, ParkEntity parkEntity)
	{
		Point size = parkEntity.GetCurrentSizing();
		float halfWidth = size.x * Tile.width / 2f;
		float halfLength = size.y * Tile.width / 2f;
		return new Vector3(
			Mathf.Clamp(position.x, minX + halfWidth, maxX - halfWidth),
			position.y,
			Mathf.Clamp(position.z, minZ + halfLength, maxZ - halfLength));
	}

	/// <summary>
	/// A ground point clamped into the rectangle, grown by margin on every side.
	/// </summary>
	public Vector3 ClampPoint(Vector3 position, float margin)
	{
		return new Vector3(
			Mathf.Clamp(position.x, minX - margin, maxX + margin),
			position.y,
			Mathf.Clamp(position.z, minZ - margin, maxZ + margin));
	}
}
