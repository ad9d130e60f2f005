using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI
{
	/// <summary>
	/// The park's economy, worked out from what stands in it. Each attraction that runs (open,
	/// reached from the entrance, not broken) offers its capacity and gives its visitors a
	/// satisfaction (0 to 100) from its card's figures and the decorations and booths around it.
	/// From those come the visitors arriving per hour (PeepGeneration), how they spread over the
	/// attractions (each one's visitors per hour, load and cash flow, stored in its BasicBrick),
	/// the entrance's storage and the park's value. It is worked out again when the park changes
	/// and every few seconds, and each time SimulationCalculationFinished is sent.
	/// </summary>
	public class SimulationManager : IEventObserver
	{
		/// <summary>
		/// Each place of an attraction's capacity serves this many visitors per hour.
		/// </summary>
		private const float VISITORS_PER_CAPACITY_PER_HOUR = 2f;

		/// <summary>
		/// A visitor goes on this many attractions during a visit.
		/// </summary>
		private const float ATTRACTIONS_PER_VISIT = 3f;

		/// <summary>
		/// The entrance stores this many hours of ticket sales; it can be collected from a tenth.
		/// </summary>
		private const float ENTRANCE_STORAGE_HOURS = 4f;
		private const float ENTRANCE_COLLECT_RATIO = 0.1f;

		private const float NEUTRAL_SATISFACTION = 50f;
		private const float MAX_DECORATION_BONUS = 30f;
		private const float BOOTH_BONUS = 10f;

		private const float RECALCULATION_INTERVAL = 5f;
		private const float SIMULATION_TIMEOUT = 10f;

		private static SimulationManager instance;

		public bool isLoaded = false;
		public bool shouldStartSimulationOnParkLoad = false;

		private bool isSimulationDone = false;
		private bool isDirty = true;
		private float initializeTime;
		private IEnumerator simulationCoroutine;

		private float peepGeneration;
		private int realParkCapacity;
		private float peepsSatisfaction;
		private float weightedPeepsSatisfaction;
		private float parkValueFromItemsPlaced;

		private readonly Type[] eventTypes = new Type[]
		{
			typeof(ParkEditorEvent),
			typeof(TerraformEditorEvent)
		};

		public static SimulationManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SimulationManager();
				}
				return instance;
			}
		}

		private SimulationManager()
		{
		}

		/// <summary>
		/// Visitors arriving at the park per hour.
		/// </summary>
		public float PeepGeneration
		{
			get { return peepGeneration; }
		}

		/// <summary>
		/// The places of all the attractions that run.
		/// </summary>
		public int RealParkCapacity
		{
			get { return realParkCapacity; }
		}

		/// <summary>
		/// The placing cost of everything standing in the park.
		/// </summary>
		public float ParkValueFromItemsPlaced
		{
			get { return parkValueFromItemsPlaced; }
		}

		/// <summary>
		/// Items placed, card upgrades and land bought; at least 1.
		/// </summary>
		public float ParkValue
		{
			get
			{
				float value = parkValueFromItemsPlaced;
				if (CardInventory.Instance != null)
				{
					value += CardInventory.Instance.UpgradedCardsTotalValue;
				}
				if (ParkManager.currentParkManager != null)
				{
					value += ParkManager.currentParkManager.GetParkExpansionsValue();
				}
				return Mathf.Max(1f, value);
			}
		}

		/// <summary>
		/// The coins the entrance can hold: some hours of ticket sales at the current price.
		/// </summary>
		public int ParkEntranceStorage
		{
			get
			{
				ParkEntrance parkEntrance = ParkManager.currentPark != null ? ParkManager.currentPark.GetParkEntrance() : null;
				int price = parkEntrance != null ? parkEntrance.CurrentPrice : 0;
				return Mathf.Max(0, Mathf.RoundToInt(peepGeneration * price * ENTRANCE_STORAGE_HOURS));
			}
		}

		public float ParkEntranceStorageToCollect
		{
			get { return Mathf.Max(1f, ParkEntranceStorage * ENTRANCE_COLLECT_RATIO); }
		}

		/// <summary>
		/// Starts the simulation of the loaded (or new) park: it is worked out at once, then again
		/// whenever the park changes.
		/// </summary>
		public void Initialize(bool isNewPark)
		{
			EventSystem.Register(this, eventTypes);
			initializeTime = Time.realtimeSinceStartup;
			isSimulationDone = false;
			isDirty = true;

			if (simulationCoroutine != null)
			{
				CoroutineRunner.StopCoroutine(simulationCoroutine);
			}
			simulationCoroutine = RunSimulation();
			CoroutineRunner.RunCoroutine(simulationCoroutine);
		}

		public bool IsSimulationProcessDoneOrTimedOut()
		{
			return isSimulationDone || Time.realtimeSinceStartup - initializeTime > SIMULATION_TIMEOUT;
		}

		public void Dispose()
		{
			EventSystem.Unregister(this, eventTypes);
			if (simulationCoroutine != null)
			{
				CoroutineRunner.StopCoroutine(simulationCoroutine);
				simulationCoroutine = null;
			}
			isSimulationDone = false;
			isLoaded = false;
		}

		public void HandleEvent(IComparable gameEvent, object data)
		{
			if (gameEvent is ParkEditorEvent)
			{
				ParkEditorEvent parkEditorEvent = (ParkEditorEvent)(int)gameEvent;
				if (parkEditorEvent == ParkEditorEvent.ParkChanged || parkEditorEvent == ParkEditorEvent.CardUpgraded || parkEditorEvent == ParkEditorEvent.ExpansionSlotPurchased)
				{
					isDirty = true;
				}
			}
			else if (gameEvent is TerraformEditorEvent)
			{
				isDirty = true;
			}
		}

		private IEnumerator RunSimulation()
		{
			float countdown = 0f;
			while (true)
			{
				countdown -= Time.deltaTime;
				if (isDirty || shouldStartSimulationOnParkLoad || countdown <= 0f)
				{
					isDirty = false;
					shouldStartSimulationOnParkLoad = false;
					countdown = RECALCULATION_INTERVAL;
					Simulate();
					isSimulationDone = true;
					isLoaded = true;
					EventSystem.Dispatch(ParkEditorEvent.SimulationCalculationFinished);
				}
				yield return null;
			}
		}

		#region Satisfaction

		/// <summary>
		/// The average satisfaction (0 to 100) the attractions give, weighted by their visitors
		/// when weightedByVisitors is set.
		/// </summary>
		public float GetPeepsSatisfaction(bool weightedByVisitors)
		{
			return weightedByVisitors ? weightedPeepsSatisfaction : peepsSatisfaction;
		}

		/// <summary>
		/// How pleased visitors are at the gate (0 to 100): the park's satisfaction, less when the
		/// ticket costs more than they will pay.
		/// </summary>
		public float GetPeepsSatisfactionOnEnterPark()
		{
			ParkEntrance parkEntrance = ParkManager.currentPark != null ? ParkManager.currentPark.GetParkEntrance() : null;
			if (parkEntrance == null)
			{
				return peepsSatisfaction;
			}
			return Mathf.Clamp(peepsSatisfaction * GetPriceFactor(parkEntrance.CurrentPrice), 0f, 100f);
		}

		public EntrancePriceBonusTypeEnum GetEntrancePriceBonusStatus()
		{
			ParkEntrance parkEntrance = ParkManager.currentPark != null ? ParkManager.currentPark.GetParkEntrance() : null;
			return GetEntrancePriceBonusStatus(parkEntrance != null ? parkEntrance.CurrentPrice : 0);
		}

		/// <summary>
		/// The table of price bonuses has no kinds, so every price has the one status.
		/// </summary>
		public EntrancePriceBonusTypeEnum GetEntrancePriceBonusStatus(int price)
		{
			return default(EntrancePriceBonusTypeEnum);
		}

		/// <summary>
		/// The price visitors find fair grows with their satisfaction, from half the default price
		/// (nobody pleased) to one and a half times it (everyone pleased). A price above it keeps
		/// visitors away in proportion; a cheaper one brings up to half as many again.
		/// </summary>
		private float GetPriceFactor(int price)
		{
			float fairPrice = SimulationParameters.GetDefaultStartingPriceValue() * (0.5f + peepsSatisfaction / 100f);
			if (price <= 0)
			{
				return 1.5f;
			}
			return Mathf.Clamp(fairPrice / price, 0f, 1.5f);
		}

		/// <summary>
		/// The satisfaction an entity gives its visitors: rides from their excitement against their
		/// nausea, other attractions a neutral one; plus the decoration around it and the info and
		/// janitor booths covering it.
		/// </summary>
		private float GetEntitySatisfaction(ParkEntity parkEntity, List<ParkEntity> booths)
		{
			float satisfaction = NEUTRAL_SATISFACTION;
			int excitement = 0;
			int nausea = 0;
			CoasterBrick coasterBrick = parkEntity.construction.GetBrick<CoasterBrick>();
			RideData rideData = parkEntity.parkEntityData as RideData;
			if (coasterBrick != null)
			{
				excitement = coasterBrick.Excitement;
				nausea = coasterBrick.Nausea;
			}
			else if (rideData != null)
			{
				rideData.Excitement(parkEntity.Level, out excitement);
				rideData.Nausea(parkEntity.Level, out nausea);
			}
			if (excitement + nausea > 0)
			{
				satisfaction = (NEUTRAL_SATISFACTION + 100f * excitement / (excitement + nausea)) / 2f;
			}

			DecoratedBrick decoratedBrick = parkEntity.construction.GetBrick<DecoratedBrick>();
			if (decoratedBrick != null)
			{
				satisfaction += Mathf.Min(MAX_DECORATION_BONUS, decoratedBrick.TotalDecoration);
			}
			for (int i = 0; i < booths.Count; i++)
			{
				if (booths[i].ConnectedToEntrance && InfluenceBrick.IsWithinInfluenceRange(parkEntity, booths[i]))
				{
					satisfaction += BOOTH_BONUS;
				}
			}
			return Mathf.Clamp(satisfaction, 0f, 100f);
		}

		#endregion

		/// <summary>
		/// Works out the park once: capacities and satisfactions, then visitors per hour, then each
		/// attraction's share of them, its load and its cash flow.
		/// </summary>
		private void Simulate()
		{
			if (ParkManager.currentPark == null)
			{
				return;
			}
			List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
			List<ParkEntity> booths = parkEntities.FindAll(delegate (ParkEntity pe)
			{
				return pe.parkEntityData is InfoBoothData || pe.parkEntityData is JanitorBoothData;
			});

			int count = parkEntities.Count;
			float[] satisfactions = new float[count];
			int[] capacities = new int[count];
			bool[] operating = new bool[count];

			float placedValue = 0f;
			int totalCapacity = 0;
			float satisfactionSum = 0f;
			float weightedSum = 0f;
			int operatingCount = 0;

			for (int i = 0; i < count; i++)
			{
				ParkEntity parkEntity = parkEntities[i];
				placedValue += parkEntity.GetPlacingCost();

				int capacity;
				parkEntity.MaxCapacity(parkEntity.Level, out capacity);
				capacities[i] = Mathf.Max(0, capacity);
				operating[i] = capacities[i] > 0 && parkEntity.IsOperating();
				satisfactions[i] = GetEntitySatisfaction(parkEntity, booths);

				if (operating[i])
				{
					totalCapacity += capacities[i];
					satisfactionSum += satisfactions[i];
					weightedSum += satisfactions[i] * capacities[i];
					operatingCount++;
				}
			}

			parkValueFromItemsPlaced = placedValue;
			realParkCapacity = totalCapacity;
			peepsSatisfaction = operatingCount > 0 ? satisfactionSum / operatingCount : 0f;
			weightedPeepsSatisfaction = totalCapacity > 0 ? weightedSum / totalCapacity : 0f;

			ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
			float priceFactor = parkEntrance != null ? GetPriceFactor(parkEntrance.CurrentPrice) : 1f;
			float capacityPerHour = totalCapacity * VISITORS_PER_CAPACITY_PER_HOUR;
			peepGeneration = capacityPerHour / ATTRACTIONS_PER_VISIT * (weightedPeepsSatisfaction / 100f) * priceFactor;

			float rideRequestsPerHour = peepGeneration * ATTRACTIONS_PER_VISIT;
			for (int i = 0; i < count; i++)
			{
				BasicBrick basicBrick = parkEntities[i].construction.GetBrick<BasicBrick>();
				if (basicBrick == null)
				{
					continue;
				}
				if (!operating[i] || weightedSum <= 0f)
				{
					basicBrick.CopyPresimulationValues(0f, 0, 0f, 0f, satisfactions[i]);
					continue;
				}

				float share = satisfactions[i] * capacities[i] / weightedSum;
				float maxPerHour = capacities[i] * VISITORS_PER_CAPACITY_PER_HOUR;
				float peepsPerHour = Mathf.Min(maxPerHour, rideRequestsPerHour * share);
				float load = peepsPerHour / VISITORS_PER_CAPACITY_PER_HOUR;

				CollectableBrick collectableBrick = parkEntities[i].construction.GetBrick<CollectableBrick>();
				float cashPerHour = collectableBrick != null ? peepsPerHour * collectableBrick.CurrentPrice : 0f;

				basicBrick.CopyPresimulationValues(peepsPerHour, Mathf.RoundToInt(rideRequestsPerHour * share), cashPerHour, load, satisfactions[i]);
			}
		}
	}
}
