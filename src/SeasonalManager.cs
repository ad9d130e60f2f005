using System.Collections.Generic;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Social;
using UnityEngine;

/// <summary>
/// The seasonal event running now, from the Seasonals table and the server clock: its name ("" when
/// none) picks the seasonal cards, packs and art. The player may turn the seasonal effects off;
/// a first session has no seasonal event at all.
/// </summary>
public class SeasonalManager
{
	private const string SEASONALS_TABLE = "Seasonals";
	private const string FX_DISABLED_KEY = "SeasonalFXDisabled";

	private static SeasonalManager instance;
	private static bool disabledForThisSession;

	private List<SeasonalEventData> seasonals;

	public static SeasonalManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new SeasonalManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// The name of the seasonal event running now, or "".
	/// </summary>
	public string Seasonal
	{
		get
		{
			if (disabledForThisSession)
			{
				return string.Empty;
			}
			if (seasonals == null)
			{
				seasonals = GameDataManager.GetListFromDatabase<SeasonalEventData>(SEASONALS_TABLE) ?? new List<SeasonalEventData>();
			}
			System.DateTime? now = TimeManager.Instance.GetDateTime();
			if (!now.HasValue)
			{
				return string.Empty;
			}
			for (int i = 0; i < seasonals.Count; i++)
			{
				System.DateTime? start = JsonUtilityX.String2DateTime(seasonals[i].startDateTime);
				System.DateTime? end = JsonUtilityX.String2DateTime(seasonals[i].endDateTime);
				if (start.HasValue && end.HasValue && now.Value >= start.Value && now.Value < end.Value)
				{
					return seasonals[i].seasonal ?? string.Empty;
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// The player's choice in the settings, kept on the device.
	/// </summary>
	public bool IsSeasonalFXDisabled
	{
		get { return PlayerPrefs.GetInt(FX_DISABLED_KEY, 0) == 1; }
		set
		{
			PlayerPrefs.SetInt(FX_DISABLED_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// No seasonal event until the game is started again.
	/// </summary>
	public void DisableSeasonalForThisSession()
	{
		disabledForThisSession = true;
	}

	public void Dispose()
	{
		instance = null;
	}
}
