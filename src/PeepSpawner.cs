using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.AI;

/// <summary>
/// The park's visitors. As many are in the park as the simulation's loads add up to (the average
/// number of visitors on each attraction): they arrive while there are fewer, go from attraction
/// to attraction (each visit takes a place of its capacity for a while) and leave after a few.
/// When the park loads, the visitors the attractions held are put back at once. Each visitor is
/// a kid, a teen or an adult, drawn from the default profiles' shares.
/// </summary>
public class PeepSpawner
{
	public enum PeepProfile
	{
		Kid,
		Teen,
		Adult
	}

	private class Peep
	{
		public PeepProfile profile;
		public ParkEntity currentEntity;
		public float timeLeft;
		public int attractionsLeft;
	}

	/// <summary>
	/// Seconds on an attraction, and walking between two.
	/// </summary>
	private const float VISIT_SECONDS = 30f;
	private const float WALK_SECONDS = 10f;
	private const int MIN_ATTRACTIONS_PER_VISIT = 2;
	private const int MAX_ATTRACTIONS_PER_VISIT = 5;
	private const int INITIAL_PEEPS_PER_FRAME = 5;

	/// <summary>
	/// Visitors come in at most this many per second while the park holds fewer than its loads.
	/// </summary>
	private const float ARRIVALS_PER_SECOND = 1f;

	private readonly Park park;
	private readonly List<Peep> peeps = new List<Peep>();
	private int initialPeepsInPark = 0;
	private bool peepsActive = true;
	private float arrivalsDue = 0f;

	public PeepSpawner(Park park)
	{
		this.park = park;
		HasStoppedSpawningInitialPeepsInPark = true;
	}

	public bool ShouldStopSpawningInitialPeepsInPark { get; set; }

	public bool HasStoppedSpawningInitialPeepsInPark { get; private set; }

	public int GetAmountOfPeeps()
	{
		return peeps.Count;
	}

	public int GetAmountOfKidsInPark()
	{
		return CountProfile(PeepProfile.Kid);
	}

	public int GetAmountOfTeensInPark()
	{
		return CountProfile(PeepProfile.Teen);
	}

	public int GetAmountOfAdultsInPark()
	{
		return CountProfile(PeepProfile.Adult);
	}

	private int CountProfile(PeepProfile profile)
	{
		int count = 0;
		for (int i = 0; i < peeps.Count; i++)
		{
			if (peeps[i].profile == profile)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// While visitors are not active (a coaster is being built) nobody arrives or moves.
	/// </summary>
	public void PeepsActivate(bool active)
	{
		peepsActive = active;
	}

	/// <summary>
	/// The visitors the loaded attractions held when the park was saved: the sum of their loads.
	/// </summary>
	public void CalculateInitialPeepsInPark()
	{
		initialPeepsInPark = GetPeepsForLoads();
	}

	/// <summary>
	/// The visitors the attractions hold on average, by the last simulation.
	/// </summary>
	private int GetPeepsForLoads()
	{
		float load = 0f;
		List<ParkEntity> parkEntities = park.GetParkEntitiesAsList();
		for (int i = 0; i < parkEntities.Count; i++)
		{
			BasicBrick basicBrick = parkEntities[i].construction.GetBrick<BasicBrick>();
			if (basicBrick != null)
			{
				load += basicBrick.LoadPresimulation;
			}
		}
		return Mathf.RoundToInt(load);
	}

	/// <summary>
	/// Puts the initial visitors in the park, a few per frame, until they are all in or the park
	/// asks to stop.
	/// </summary>
	public IEnumerator SpawnInitialPeepsOnPark()
	{
		HasStoppedSpawningInitialPeepsInPark = false;
		int spawned = 0;
		while (spawned < initialPeepsInPark && !ShouldStopSpawningInitialPeepsInPark)
		{
			for (int i = 0; i < INITIAL_PEEPS_PER_FRAME && spawned < initialPeepsInPark; i++)
			{
				SpawnPeep(Random.Range(0f, VISIT_SECONDS));
				spawned++;
			}
			yield return null;
		}
		HasStoppedSpawningInitialPeepsInPark = true;
	}

	/// <summary>
	/// One step of the visitors' time: arrivals while the park holds fewer visitors than its
	/// loads, then every visitor whose visit or walk is over moves on.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (!peepsActive || deltaTime <= 0f || !SimulationManager.Instance.isLoaded)
		{
			return;
		}

		if (peeps.Count < GetPeepsForLoads())
		{
			arrivalsDue += ARRIVALS_PER_SECOND * deltaTime;
			while (arrivalsDue >= 1f)
			{
				arrivalsDue -= 1f;
				SpawnPeep(0f);
			}
		}
		else
		{
			arrivalsDue = 0f;
		}

		for (int i = peeps.Count - 1; i >= 0; i--)
		{
			Peep peep = peeps[i];
			peep.timeLeft -= deltaTime;
			if (peep.timeLeft > 0f)
			{
				continue;
			}
			ParkEntity previousEntity = peep.currentEntity;
			LeaveEntity(peep);
			if (peep.attractionsLeft <= 0 || !EnterNextEntity(peep, previousEntity))
			{
				peeps.RemoveAt(i);
			}
		}
	}

	private void SpawnPeep(float timeAlreadySpent)
	{
		Peep peep = new Peep();
		peep.profile = DrawProfile();
		peep.attractionsLeft = Random.Range(MIN_ATTRACTIONS_PER_VISIT, MAX_ATTRACTIONS_PER_VISIT + 1);
		if (EnterNextEntity(peep, null))
		{
			peep.timeLeft -= timeAlreadySpent;
			peeps.Add(peep);
		}
	}

	/// <summary>
	/// The visitor goes to another attraction that runs and has room, chosen at random in
	/// proportion to the satisfaction it gives; false when there is none.
	/// </summary>
	private bool EnterNextEntity(Peep peep, ParkEntity previousEntity)
	{
		List<ParkEntity> parkEntities = park.GetParkEntitiesAsList();
		float totalWeight = 0f;
		List<ParkEntity> candidates = new List<ParkEntity>();
		List<float> weights = new List<float>();
		for (int i = 0; i < parkEntities.Count; i++)
		{
			ParkEntity parkEntity = parkEntities[i];
			BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
			if (basicBrick == null || parkEntity == previousEntity || !parkEntity.IsOperating() || basicBrick.IsFull(false))
			{
				continue;
			}
			float weight = Mathf.Max(1f, basicBrick.AvgSatisfaction);
			candidates.Add(parkEntity);
			weights.Add(weight);
			totalWeight += weight;
		}
		if (candidates.Count == 0)
		{
			return false;
		}

		float pick = Random.Range(0f, totalWeight);
		int chosen = candidates.Count - 1;
		for (int i = 0; i < candidates.Count; i++)
		{
			pick -= weights[i];
			if (pick <= 0f)
			{
				chosen = i;
				break;
			}
		}

		ParkEntity entity = candidates[chosen];
		BasicBrick brick = entity.construction.GetBrick<BasicBrick>();
		if (!brick.AddPeepToEntity(false, 1))
		{
			return false;
		}
		peep.currentEntity = entity;
		peep.timeLeft = WALK_SECONDS + VISIT_SECONDS;
		peep.attractionsLeft--;
		return true;
	}

	private void LeaveEntity(Peep peep)
	{
		if (peep.currentEntity != null)
		{
			BasicBrick basicBrick = peep.currentEntity.construction.GetBrick<BasicBrick>();
			if (basicBrick != null)
			{
				basicBrick.RemovePeepFromEntity(false);
			}
			peep.currentEntity = null;
		}
	}

	/// <summary>
	/// The visitors on an entity that goes walk on at once.
	/// </summary>
	public void OnParkEntityRemoved(ParkEntity parkEntity)
	{
		for (int i = 0; i < peeps.Count; i++)
		{
			if (peeps[i].currentEntity == parkEntity)
			{
				peeps[i].currentEntity = null;
				peeps[i].timeLeft = 0f;
			}
		}
	}

	/// <summary>
	/// A kid, a teen or an adult, by the shares of the default profiles (equal shares when the
	/// table has none of them).
	/// </summary>
	private static PeepProfile DrawProfile()
	{
		float[] shares = new float[3];
		List<DefaultProfileData> profiles = DefaultProfilesDistribution.profiles;
		for (int i = 0; profiles != null && i < profiles.Count; i++)
		{
			string name = profiles[i].profile != null ? profiles[i].profile.ToLowerInvariant() : string.Empty;
			if (name.Contains("kid") || name.Contains("child"))
			{
				shares[(int)PeepProfile.Kid] += profiles[i].percentage;
			}
			else if (name.Contains("teen"))
			{
				shares[(int)PeepProfile.Teen] += profiles[i].percentage;
			}
			else if (name.Contains("adult"))
			{
				shares[(int)PeepProfile.Adult] += profiles[i].percentage;
			}
		}
		float total = shares[0] + shares[1] + shares[2];
		if (total <= 0f)
		{
			return (PeepProfile)Random.Range(0, 3);
		}
		float pick = Random.Range(0f, total);
		for (int i = 0; i < 3; i++)
		{
			pick -= shares[i];
			if (pick <= 0f)
			{
				return (PeepProfile)i;
			}
		}
		return PeepProfile.Adult;
	}

	/// <summary>
	/// Every visitor leaves.
	/// </summary>
	public void Dispose()
	{
		for (int i = 0; i < peeps.Count; i++)
		{
			LeaveEntity(peeps[i]);
		}
		peeps.Clear();
		ShouldStopSpawningInitialPeepsInPark = true;
	}
}
