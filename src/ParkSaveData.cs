using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

/// <summary>
/// The save of the park: every entity standing in it and the entrance.
/// </summary>
[Serializable]
public class ParkSaveData : SaveData<Park, ParkSaveData>
{
	public ParkEntitySaveData[] parkEntitiesSaveData = new ParkEntitySaveData[0];
	public ParkEntranceSaveData parkEntranceSaveData = new ParkEntranceSaveData();

	protected override void FillSaveDataObject(Park owner)
	{
		List<ParkEntity> parkEntities = owner.GetParkEntitiesAsList();
		parkEntitiesSaveData = new ParkEntitySaveData[parkEntities.Count];
		for (int i = 0; i < parkEntities.Count; i++)
		{
			parkEntitiesSaveData[i] = parkEntities[i].CreateSaveData();
		}
		ParkEntrance parkEntrance = owner.GetParkEntrance();
		parkEntranceSaveData = new ParkEntranceSaveData();
		parkEntranceSaveData.currentPrice = parkEntrance.CurrentPrice;
		parkEntranceSaveData.lastCashCollectDateTimeString = parkEntrance.LastCashCollectDateTime.HasValue
			? JsonUtilityX.DateTime2String(parkEntrance.LastCashCollectDateTime)
			: string.Empty;
	}

	/// <summary>
	/// Makes the loaded save ready to use: entries without a card name are dropped, and a missing
	/// entrance save becomes an empty one.
	/// </summary>
	public void CompileLoadedData()
	{
		List<ParkEntitySaveData> compiled = new List<ParkEntitySaveData>();
		if (parkEntitiesSaveData != null)
		{
			for (int i = 0; i < parkEntitiesSaveData.Length; i++)
			{
				if (parkEntitiesSaveData[i] != null && !string.IsNullOrEmpty(parkEntitiesSaveData[i].identificationName))
				{
					compiled.Add(parkEntitiesSaveData[i]);
				}
			}
		}
		parkEntitiesSaveData = compiled.ToArray();

		if (parkEntranceSaveData == null)
		{
			parkEntranceSaveData = new ParkEntranceSaveData();
		}
	}
}
