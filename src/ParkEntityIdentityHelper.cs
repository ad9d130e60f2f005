using Evrivik.RCTM.L10N;

/// <summary>
/// What kind of entity a card makes, read from its data class.
/// </summary>
public static class ParkEntityIdentityHelper
{
	private const string CARD_TYPE_KEY_PREFIX = "card_type__";

	public static bool IsParkEntityProp(ParkEntity parkEntity)
	{
		return parkEntity != null && parkEntity.parkEntityData is PropData;
	}

	public static bool IsParkEntityMaintenanceBooth(ParkEntity parkEntity)
	{
		return parkEntity != null && parkEntity.parkEntityData is MaintenanceData;
	}

	public static bool IsParkEntityCoaster(BaseCardData parkEntityData)
	{
		return parkEntityData is BaseCoasterData;
	}

	/// <summary>
	/// Decorations and booths act on the entities around them, within their range.
	/// </summary>
	public static bool DoesParkEntityDataInfluenceOthers(BaseCardData parkEntityData)
	{
		return parkEntityData is InfluenceablePEData;
	}

	/// <summary>
	/// The localized name of the card's type ("Flat ride", "Decoration"...).
	/// </summary>
	public static string GetParkEntityTypeNameForDisplay(BaseCardData parkEntityData)
	{
		if (parkEntityData == null)
		{
			return string.Empty;
		}
		return Localization.Instance.GetLocalizedString(CARD_TYPE_KEY_PREFIX + parkEntityData.cardType.ToString().ToLowerInvariant());
	}
}
