using System;

/// <summary>
/// A mission in one of the three slots: its row of the Missions table and the player's progress.
/// </summary>
[Serializable]
public class MissionItem
{
	public string assetName = string.Empty;
	public MissionState state = MissionState.Created;

	/// <summary>
	/// Shown until the player has seen the mission in the open bubble.
	/// </summary>
	public bool hasNewBadge = true;

	/// <summary>
	/// The card the mission is about, or empty.
	/// </summary>
	public string setSpecific = string.Empty;

	public int counter;
	public int needed;
	public int reward;

	/// <summary>
	/// When the mission was given, as JsonUtilityX writes it; empty for a mission with no time
	/// limit.
	/// </summary>
	public string startDateTime = string.Empty;

	[NonSerialized]
	private MissionTable missionTable;

	public MissionItem()
	{
	}

	public MissionItem(MissionTable row, DateTime? now)
	{
		assetName = row.assetName;
		setSpecific = row.setSpecific ?? string.Empty;
		needed = Math.Max(1, row.needed);
		reward = row.reward;
		startDateTime = row.duration > 0f ? JsonUtilityX.DateTime2String(now) : string.Empty;
		missionTable = row;
	}

	public MissionTable MissionTable
	{
		get
		{
			if (missionTable == null)
			{
				missionTable = MissionManager.GetMissionTable(assetName);
			}
			return missionTable;
		}
	}

	/// <summary>
	/// When a timed mission runs out, or null for a mission without a time limit.
	/// </summary>
	public DateTime? EndDateTime
	{
		get
		{
			DateTime? start = JsonUtilityX.String2DateTime(startDateTime);
			if (!start.HasValue || MissionTable == null || MissionTable.duration <= 0f)
			{
				return null;
			}
			return start.Value.AddHours(MissionTable.duration);
		}
	}
}
