using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// The decorations around an attraction: the decorations whose area covers it, and the
/// decoration they add up to, which raises its visitors' satisfaction.
/// </summary>
public class DecoratedBrick : Brick
{
	public ParkEntity entity;

	private readonly List<ParkEntity> decorations = new List<ParkEntity>();
	private int totalDecoration;

	public DecoratedBrick(ParkEntityConstruction construction, ParkEntity entity)
		: base(construction)
	{
		this.entity = entity;
	}

	public int TotalDecoration
	{
		get { return totalDecoration; }
	}

	/// <summary>
	/// Attractions take decoration; decorations and booths do not.
	/// </summary>
	public static bool CanBeAffectedByProps(ParkEntity parkEntity)
	{
		if (parkEntity == null || parkEntity.parkEntityData == null)
		{
			return false;
		}
		switch (parkEntity.parkEntityData.cardType)
		{
			case CardTypeEnum.Blueprint:
			case CardTypeEnum.BYO:
			case CardTypeEnum.FlatRide:
			case CardTypeEnum.Station:
			case CardTypeEnum.Resto:
			case CardTypeEnum.Shop:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Finds again the decorations covering the entity and adds up their decoration.
	/// </summary>
	public void UpdateListOfDecorations(List<ParkEntity> allDecorations)
	{
		decorations.Clear();
		totalDecoration = 0;
		for (int i = 0; i < allDecorations.Count; i++)
		{
			ParkEntity decoration = allDecorations[i];
			if (!InfluenceBrick.IsWithinInfluenceRange(entity, decoration))
			{
				continue;
			}
			decorations.Add(decoration);
			int value;
			PropData propData = decoration.parkEntityData as PropData;
			if (propData != null && propData.Decoration(decoration.Level, out value))
			{
				totalDecoration += value;
			}
		}
	}
}
