using System.Collections.Generic;

/// <summary>
/// The influence of a decoration or a booth on the entities around it: the area of its footprint
/// grown by its range (in blocks) at its level, and the entities it currently acts on.
/// </summary>
public class InfluenceBrick : Brick
{
	public ParkEntity entity;
	public InfluenceablePEData data;

	private readonly List<ParkEntity> mechanicallyEnhancedEntities = new List<ParkEntity>();

	public InfluenceBrick(ParkEntityConstruction construction, ParkEntity entity, InfluenceablePEData data)
		: base(construction)
	{
		this.entity = entity;
		this.data = data;
	}

	/// <summary>
	/// The entities a maintenance booth keeps in repair.
	/// </summary>
	public List<ParkEntity> MechanicallyEnhancedEntities
	{
		get { return mechanicallyEnhancedEntities; }
	}

	public int GetRange()
	{
		int range;
		data.Range(entity.Level, out range);
		return range;
	}

	public void AddToListOfMechanicallyEnhancingEntities(ParkEntity parkEntity)
	{
		if (!mechanicallyEnhancedEntities.Contains(parkEntity))
		{
			mechanicallyEnhancedEntities.Add(parkEntity);
		}
	}

	public void RemoveFromListOfMechanicallyEnhancingEntities(ParkEntity parkEntity)
	{
		mechanicallyEnhancedEntities.Remove(parkEntity);
	}

	public void ClearListOfMechanicallyEnhancingEntities()
	{
		mechanicallyEnhancedEntities.Clear();
	}

	public void ShowAreaOfInfluence()
	{
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			component.ShowAreaOfInfluenceTiles();
		}
	}

	public void HideAreaOfInfluence()
	{
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			component.HideRadiusOfInfluenceTiles();
		}
	}

	private ParkEntityComponent GetComponent()
	{
		return entity.gameObject != null ? entity.gameObject.GetComponent<ParkEntityComponent>() : null;
	}

	/// <summary>
	/// True when the target's footprint overlaps the influencer's area of influence, both where
	/// they stand in the grid.
	/// </summary>
	public static bool IsWithinInfluenceRange(ParkEntity target, ParkEntity influencer)
	{
		return IsWithinInfluenceRange(target, target.PositionInGrid, influencer, influencer.PositionInGrid);
	}

	/// <summary>
	/// The same test with the two entities at the given grid positions.
	/// </summary>
	public static bool IsWithinInfluenceRange(ParkEntity target, Point targetPosition, ParkEntity influencer, Point influencerPosition)
	{
		InfluenceBrick influenceBrick = influencer.construction.GetBrick<InfluenceBrick>();
		if (influenceBrick == null || target == influencer)
		{
			return false;
		}
		int range = influenceBrick.GetRange();
		Point influencerSize = influencer.GetCurrentSizing();
		Point targetSize = target.GetCurrentSizing();

		int areaMinX = influencerPosition.x - range;
		int areaMinY = influencerPosition.y - range;
		int areaMaxX = influencerPosition.x + influencerSize.x - 1 + range;
		int areaMaxY = influencerPosition.y + influencerSize.y - 1 + range;

		int targetMaxX = targetPosition.x + targetSize.x - 1;
		int targetMaxY = targetPosition.y + targetSize.y - 1;

		return targetPosition.x <= areaMaxX && targetMaxX >= areaMinX
			&& targetPosition.y <= areaMaxY && targetMaxY >= areaMinY;
	}
}
