using System;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// A row of the Missions table: what the player has to do, how much, and the reward. A Specific
/// goal may name a card (setSpecific) or a build-menu filter (filter); left empty, any card counts.
/// </summary>
[Serializable]
public class MissionTable
{
	public string assetName = string.Empty;

	/// <summary>
	/// Tutorial missions come first, in table order, have no time limit and cannot be skipped.
	/// </summary>
	public MissionTypeEnum type;

	public int levelMin;

	/// <summary>
	/// Localization key of the text; {0} is the amount needed and {1} the card's name.
	/// </summary>
	public string locId = string.Empty;

	public MissionActionEnum missionAction;
	public MissionGoalEnum missionGoal;
	public string setSpecific = string.Empty;
	public string filter = string.Empty;
	public int needed = 1;

	/// <summary>
	/// Hours a non-tutorial mission runs before it is replaced.
	/// </summary>
	public float duration;

	/// <summary>
	/// Tickets that complete a running non-tutorial mission at once.
	/// </summary>
	public int skipValue;

	/// <summary>
	/// The reward: a card pack (reward is the number of packs), or tickets, or coins (reward is
	/// the amount); and XP in any case.
	/// </summary>
	public string cardPack = string.Empty;
	public bool tickets;
	public bool coins;
	public int reward;
	public int rewardXp;
}
