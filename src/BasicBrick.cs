/*
 * Keeps a park entity's live occupancy and its presimulation statistics. Real and virtual peeps
 * are counted separately, each capped by the entity's capacity at its current level. Every tenth
 * real peep added raises the PlaySoundOnPeep event. Presimulation values come either from save
 * data or from CopyPresimulationValues, and the cash-flow and load getters apply the current
 * marketing boosts on read. Satisfaction must be handled in order:
 * ResetSatisfactionStatCalculationParameters, then AccumulateSatisfactionStat once per peep, then
 * CalculateSatisfactionStat.
 */
using System;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.ParkEditor;
using UnityEngine;

public class BasicBrick : Brick
{
  /// <summary>
  /// The sound counter wraps at this value, and each wrap fires the sound event once.
  /// </summary>
  private const int MAX_PEEPS_FOR_SOUND = 10;

  public ParkEntity entity;
  public BaseCardData data;

  protected int peepsInEntity;
  protected int virtualPeepsInEntity;
  private int peepCounterForSound;

  protected float peepsPerHourPresimulation;
  protected int numRequestsPresimulation;
  protected float cashFlowPresimulation;
  protected float loadPresimulation;

  private float avgSatisfaction;
  private int peepCountForSatisfactionCalculation;
  private float accumulatedSatisfaction;

  /// <summary>
  /// Starts with an empty handler, so the invocation in CountPeepsForSound needs no null check.
  /// </summary>
  private event Action playSoundOnPeepDelegate = delegate { };

  public event Action PlaySoundOnPeep
  {
    add
    {
      this.playSoundOnPeepDelegate += value;
    }
    remove
    {
      this.playSoundOnPeepDelegate -= value;
    }
  }

  public BasicBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data)
    : base(construction)
  {
    this.entity = entity;
    this.data = data;

    peepCountForSatisfactionCalculation = 0;
    accumulatedSatisfaction = 0;
  }

  /// <summary>
  /// Restores only the five presimulation values. Occupancy counters and satisfaction accumulators
  /// keep their current values.
  /// </summary>
  public override void LoadDatafromSaveData( ParkEntitySaveData peSaveData )
  {
    peepsPerHourPresimulation = peSaveData.peepsPerHourPresimulation;
    numRequestsPresimulation = peSaveData.numRequestsPresimulation;
    cashFlowPresimulation = peSaveData.cashFlowPresimulation;
    loadPresimulation = peSaveData.loadPresimulation;
    avgSatisfaction = peSaveData.avgSatisfaction;
  }

  public int PeepsInEntity
  {
    get { return this.peepsInEntity; }
  }

  public int VirtualPeepsInEntity
  {
    get { return this.virtualPeepsInEntity; }
    set { virtualPeepsInEntity = value; }
  }

  /// <summary>
  /// Compares the selected counter with the capacity at the entity's current level. It returns true
  /// once the counter reaches or passes that capacity.
  /// </summary>
  public bool IsFull( bool virtualPeep )
  {
    int maxCapacity;
    this.entity.MaxCapacity( this.entity.Level, out maxCapacity );

    return ( !virtualPeep )
            ? ( this.peepsInEntity >= maxCapacity )
            : ( this.virtualPeepsInEntity >= maxCapacity );
  }

  /// <summary>
  /// Adds exactly one peep when there is room, and returns whether it did. For example, with
  /// capacity 4 and a count of 3, the count becomes 4 and the call returns true; a second call
  /// leaves 4 and returns false. Only real peeps advance the sound counter.
  /// </summary>
  public bool AddPeepToEntity( bool isVirtual, int virtualAmount )
  {
    lock( this )
    {
      if( isVirtual )
      {
        lock( this )
        {
          int virtualPeepstemps = this.virtualPeepsInEntity;

          int maxCapacity;
          this.entity.MaxCapacity( this.entity.Level, out maxCapacity );
          bool fillPossible = ( virtualPeepstemps + 1 <= maxCapacity );
          if( fillPossible )
          {
            virtualPeepstemps++;
            // On a virtual add, occupancy rises by one but requests rise by virtualAmount, and
            // only when the add succeeds.
            numRequestsPresimulation += virtualAmount;
          }

          this.virtualPeepsInEntity = virtualPeepstemps;

          return fillPossible;
        }
      }
      else
      {
        int peepstemps = this.peepsInEntity;

        int maxCapacity;
        this.entity.MaxCapacity( this.entity.Level, out maxCapacity );
        bool fillPossible = ( peepstemps + 1 <= maxCapacity );
        if( fillPossible )
        {
          peepstemps++;
          CountPeepsForSound( 1 );
        }

        this.peepsInEntity = peepstemps;

        return fillPossible;
      }
    }
  }

  /// <summary>
  /// Subtracts amount only if the result stays non-negative; otherwise the count is unchanged and
  /// the call returns false. For example, a count of 2 with amount 3 stays 2 and returns false.
  /// </summary>
  public bool RemovePeepFromEntity( bool isVirtual, int amount = 1 )
  {
    lock( this )
    {
      if( isVirtual )
      {
        lock( this )
        {
          int virtualPeepstemps = this.virtualPeepsInEntity;

          bool positiveRemainingPeeps = ( virtualPeepstemps - amount >= 0 );

          if( positiveRemainingPeeps )
            virtualPeepstemps -= amount;

          this.virtualPeepsInEntity = virtualPeepstemps;

          return positiveRemainingPeeps;
        }
      }
      else
      {
        int peepstemps = this.peepsInEntity;

        bool positiveRemainingPeeps = ( peepstemps - amount >= 0 );

        if( positiveRemainingPeeps )
          peepstemps -= amount;

        this.peepsInEntity = peepstemps;

        return positiveRemainingPeeps;
      }
    }
  }

  /// <summary>
  /// This method and the tint methods below forward to the ParkEntityComponent on the entity's game
  /// object.
  /// </summary>
  public void StartHighlightAnimation()
  {
    this.entity.gameObject.GetComponent<ParkEntityComponent>().StartHighlightAnimation();
  }

  public void StopHighlightAnimation()
  {
    this.entity.gameObject.GetComponent<ParkEntityComponent>().StopHighlightAnimation();
  }

  public void Tint( Color colorToTint )
  {
    this.entity.gameObject.GetComponent<ParkEntityComponent>().Tint( colorToTint );
  }

  public void RemoveTint()
  {
    this.entity.gameObject.GetComponent<ParkEntityComponent>().RemoveTint();
  }

  /// <summary>
  /// Detects a wrap of the modulo counter. For example, 9 + 1 gives 10 % 10 = 0, and because 9 &gt;
  /// 0 the sound fires. With steps of 1, it fires on every tenth peep.
  /// </summary>
  private void CountPeepsForSound( int amountToAdd )
  {
    int earlierCount = peepCounterForSound;
    peepCounterForSound = ( peepCounterForSound + amountToAdd ) % MAX_PEEPS_FOR_SOUND;

    if( earlierCount > peepCounterForSound )
      this.playSoundOnPeepDelegate();
  }

  public int NumRequestsPresimulation
  {
    get { return this.numRequestsPresimulation; }
  }

  public float PeepsPerHourPresimulation
  {
    get { return this.peepsPerHourPresimulation; }
    set { this.peepsPerHourPresimulation = value; }
  }

  public float CashFlowPresimulation
  {
    get { return this.cashFlowPresimulation; }
    set { this.cashFlowPresimulation = value; }
  }

  public float LoadPresimulation
  {
    get { return this.loadPresimulation; }
    set { this.loadPresimulation = value; }
  }

  /// <summary>
  /// Adds a boost proportional to the base cash flow. For example, 50 with a boost of 0.2 returns
  /// 60.
  /// </summary>
  public float GetCashFlowWithModifiers()
  {
    var bonus = cashFlowPresimulation * MarketingCampaignsManager.Instance.GetCurrentCoinsBoost( true );
    return cashFlowPresimulation + bonus;
  }

  /// <summary>
  /// Boosts the load and divides it by capacity. For example, a load of 8 with a peeps boost of
  /// 0.25 gives 10, and 10 / 20 capacity = 0.5. A zero capacity returns 0 instead of dividing.
  /// </summary>
  public float GetRideLoad()
  {
    int rideCapacity;
    this.entity.MaxCapacity(this.entity.Level, out rideCapacity);

    //RideLoad is 0% when a ride has no patrons and is 100% when the ride is full.
    float bonus = this.LoadPresimulation * MarketingCampaignsManager.Instance.GetCurrentPeepsBoost();
    return ( rideCapacity != 0 )
      ? ( this.LoadPresimulation + bonus ) / rideCapacity
      : 0;
  }

  /// <summary>
  /// Scales the fraction to a percentage, for example 0.5 to 50.
  /// </summary>
  public float GetRideLoadPercentage()
  {
    return GetRideLoad() * 100;
  }

  public float AvgSatisfaction
  {
    get { return this.avgSatisfaction; }
  }

  public void ResetSatisfactionStatCalculationParameters()
  {
    peepCountForSatisfactionCalculation = 0;
    accumulatedSatisfaction = 0;
  }

  public void AccumulateSatisfactionStat( float satisfactionStatIncrease )
  {
    peepCountForSatisfactionCalculation++;
    accumulatedSatisfaction += satisfactionStatIncrease;
  }

  /// <summary>
  /// Averages the accumulated values and caps the result at 100. For example, three peeps summing
  /// to 330 give 110, which is stored as 100. With no peeps the average is 0.
  /// </summary>
  public void CalculateSatisfactionStat()
  {
    if( peepCountForSatisfactionCalculation != 0 )
    {
      this.avgSatisfaction = accumulatedSatisfaction / peepCountForSatisfactionCalculation;
      if( this.avgSatisfaction > 100.0f )
        this.avgSatisfaction = 100.0f;
    }
    else
      this.avgSatisfaction = 0;
  }

  /// <summary>
  /// Compares the old cash flow before overwriting it. When cash flow goes from 0 to non-zero, the
  /// collectable brick's control time members are reset.
  /// </summary>
  public void CopyPresimulationValues( float peepsPerHour, int numRequests, float cashPerHour, float load, float avgSatisfaction )
  {
    lock( this )
    {
      CollectableBrick collectableBrick = GetBrick<CollectableBrick>();

      if( collectableBrick != null && this.cashFlowPresimulation == 0 && cashPerHour != 0 )
        collectableBrick.ResetControlTimeMembers();

      this.peepsPerHourPresimulation = peepsPerHour;
      this.numRequestsPresimulation = numRequests;
      this.cashFlowPresimulation = cashPerHour;
      this.loadPresimulation = load;
      this.avgSatisfaction = avgSatisfaction;
    }
  }

  /// <summary>
  /// Clears the per-run presimulation values and the satisfaction accumulators. Load, average
  /// satisfaction and real occupancy are left as they are.
  /// </summary>
  public void ResetPresimulationValues()
  {
    lock( this )
    {
      this.peepsPerHourPresimulation =0.0f;

      this.virtualPeepsInEntity = 0;

      this.numRequestsPresimulation = 0;
      this.cashFlowPresimulation = 0.0f;

      this.ResetSatisfactionStatCalculationParameters();
    }
  }
}
