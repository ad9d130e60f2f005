using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

/// <summary>
/// The saved missions: the three slots (an empty slot is saved with no asset name) and the
/// tutorial missions already rewarded.
/// </summary>
[Serializable]
public class MissionSaveData : SaveData<MissionManager, MissionSaveData>
{
	public List<MissionItem> missions = new List<MissionItem>();
	public List<string> completedTutorialMissions = new List<string>();

	protected override void FillSaveDataObject(MissionManager owner)
	{
		missions = new List<MissionItem>();
		for (int i = 0; i < owner.Missions.Length; i++)
		{
			missions.Add(owner.Missions[i] ?? new MissionItem());
		}
		completedTutorialMissions = new List<string>(owner.CompletedTutorialMissions);
	}
}
