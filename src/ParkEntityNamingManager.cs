/*
 * Hands out running instance numbers per card identification name so that placed park entities get
 * distinct numbered names. The lazily created singleton keeps one map from name to the next free
 * number. InitializeFromDatabase must run first because it seeds every known name at 1.
 * InitializeFromCurrentParkEntities then raises each counter above the numbers already used in the
 * loaded park. After that, SetParkEntityInstanceNumber draws numbers for entities that have none,
 * and props are left unnumbered.
 */
using System.Collections.Generic;

public class ParkEntityNamingManager
{
	public static int PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED = -1;

	private static ParkEntityNamingManager instance; // Use this to get a reference to the instance

	private Dictionary<string, int> parkEntityNumberMap;

	ParkEntityNamingManager ()
	{
		parkEntityNumberMap = new Dictionary<string, int> ();
	}

	public static ParkEntityNamingManager Instance 
	{
		get 
		{
			if (instance == null) 
			{
				instance = new ParkEntityNamingManager ();
			}
			return instance;
		}
	}

	/// <summary>
	/// Clears any earlier counters and starts every name at 1. A name listed twice is simply set to
	/// 1 again.
	/// </summary>
	public void InitializeFromDatabase(List<BaseCardData> namedItemsDatabase)
	{
		if(parkEntityNumberMap.Count > 0)
		{
			parkEntityNumberMap.Clear ();
		}

		for(int i = 0, length = namedItemsDatabase.Count; i < length; ++i)
		{
			BaseCardData baseCardData = namedItemsDatabase[i];
			parkEntityNumberMap[baseCardData.identificationName] = 1;
		}
	}

	public void InitializeFromCurrentParkEntities()
	{
		List<ParkEntity> parkEntityList = ParkManager.currentPark.GetParkEntitiesAsList();
		for(int i = 0, length = parkEntityList.Count; i < length; ++i)
		{
			ParkEntity parkEntity = parkEntityList[i];
			// Props never take part in numbering, so their numbers must not advance the counters.
			if(parkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop)
			{
				continue;
			}

			int currentNumber = 0;
			// Names missing from the map are skipped, so only names seeded by
			// InitializeFromDatabase are counted. For example, if "X" starts at 1 and entities 1
			// and 3 exist, the counter ends at 4.
			if(parkEntityNumberMap.TryGetValue(parkEntity.parkEntityData.identificationName, out currentNumber))
			{
				int parkEntityInstanceNumber = parkEntity.instanceNumber;
				if(parkEntityInstanceNumber >= currentNumber)
				{
					parkEntityNumberMap[parkEntity.parkEntityData.identificationName] = parkEntityInstanceNumber + 1;
				}
			}
		}
	}

	public void SetParkEntityInstanceNumber(ParkEntity parkEntity)
	{
		// An entity that already has a number keeps it, and it is not renamed here either.
		if(parkEntity.instanceNumber != PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
		{
			return;
		}

		if(parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop)
		{
			int newInstanceNumber =  GetParkEntityInstanceNextNumber(parkEntity.parkEntityData.identificationName);
			// An unknown name yields -1, so the entity stays unassigned but still gets its name
			// set below.
			if(newInstanceNumber > PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
			{
				parkEntity.instanceNumber = newInstanceNumber;
			}
		}
		parkEntity.SetParkEntityName();
	}

	/// <summary>
	/// Returns the stored number and then stores that number plus one. For example, a stored 4
	/// returns 4 and leaves 5.
	/// </summary>
	public int GetParkEntityInstanceNextNumber(string parkEntityIdentificationName)
	{
		int currentNumber = 0;
		if(parkEntityNumberMap.TryGetValue(parkEntityIdentificationName, out currentNumber))
		{
			parkEntityNumberMap[parkEntityIdentificationName] = currentNumber + 1;
			return currentNumber;
		}

		return PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
	}
}
