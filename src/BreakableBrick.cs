/*
 * Tracks whether a ride is broken and handles its breakdown and repair. A ride breaks once its
 * durability time, extended by nearby maintenance booths, runs out, measured from the
 * CollectableBrick's last storage-full time. Booth bonuses are gathered by
 * UpdateListOfDurabilityBonusSources, which then sums them through UpdateTotalDurabilityBonus;
 * CheckIfBroken reads the total through GetDurabilityWithBonus. Repair plays a sound, sends
 * analytics, saves the park and reports a mission action.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.DeLorean;
using UnityEngine;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using System.Linq;

public class BreakableBrick : Brick
{
  public ParkEntity entity;
  public BaseCardData data;

  private List<ParkEntity> durabilityBonuses;
  protected bool broken;

  protected int durabilityBonusValue;


  public BreakableBrick( ParkEntityConstruction construction, ParkEntity entity, BaseCardData data )
    : base(construction)
  {
    this.entity = entity;
    this.data = data;

    durabilityBonuses = new List<ParkEntity>();
    broken = false;
    durabilityBonusValue = 0;
  }

  public BreakableBrick( BreakableBrick brick )
    : base( brick.entity.construction )
  {
    this.entity = brick.entity;
    this.data = brick.data;

    // The copy shares the same bonus list instance as the source brick.
    this.durabilityBonuses = brick.durabilityBonuses;
    this.broken = brick.broken;
    this.durabilityBonusValue = brick.durabilityBonusValue;
  }

  public override void LoadDatafromSaveData( ParkEntitySaveData peSaveData )
  {
  }

  public bool IsBroken
  {
    get { return broken; }
  }

  /// <summary>
  /// Does nothing when the entity is closed, already broken, or has no collectable brick. A null
  /// last storage-full time breaks the ride immediately.
  /// </summary>
  public void CheckIfBroken( bool shouldSendEvent )
  {
    if( !entity.IsOpen )
      return;

    if( broken )
      return;

    CollectableBrick collectableBrick = GetBrick<CollectableBrick>();
    if( collectableBrick != null )
    {
      if( collectableBrick.LastStorageFullDateTime == null )
        BreakRide( shouldSendEvent );
      else
      {
        int durabilityWithBonus;
        GetDurabilityWithBonus( out durabilityWithBonus );

        if( TimeManager.Instance.IsTimeOver( durabilityWithBonus, collectableBrick.LastStorageFullDateTime ) )
          BreakRide( shouldSendEvent );
      }
    }
  }

  /// <summary>
  /// Does nothing unless the ride is broken. The status is cleared, with a ParkChanged event,
  /// before the park is saved.
  /// </summary>
  public void Repair()
  {
    if( !broken )
      return;

    SoundManager.Instance.PlaySoundFX( SoundManager.Instance.SoundBank.Repair, 1.0f );

    String eventName = AnalyticsConstants.BuildingRepairEventName;

    Dictionary<String, object> parameters = new Dictionary<string, object>()
    {
      { "repairedBuildingId", entity.parkEntityData.identificationName }
    };

    AnalyticsWrapper.SendEvent( eventName, parameters );

    SetBrokenStatus( false, true );
    ParkManager.currentPark.SavePark();

    data.DispatchMissionEvent( MissionActionEnum.FixRide, 1 );
  }
  
  /// <summary>
  /// Refreshes the entity's visuals and marker, then tells the collectable brick whether the entity
  /// is available, which is the negation of broken.
  /// </summary>
  private void SetBrokenStatus( bool currentBrokenStatus, bool shouldSendEvent )
  {
    broken = currentBrokenStatus;
    entity.ApplyVisualState();
    entity.RefreshMarker();

    CollectableBrick collectableBrick = GetBrick<CollectableBrick>();
    if( collectableBrick != null )
      collectableBrick.EntityAvailabilityStatusChanged( !broken, false );

    if( shouldSendEvent )
      EventSystem.Dispatch<ParkEditorEvent>( ParkEditorEvent.ParkChanged, false );
  }

  public void BreakRide( bool shouldSendEvent )
  {
    SetBrokenStatus( true, shouldSendEvent );
    EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "BrokenRide" );
  }

  public int DurabilityBonusValue
  {
    get { return durabilityBonusValue; }
    set { durabilityBonusValue = value; }
  }

  /// <summary>
  /// Adds the bonus only when the entity defines a durability at its level. For example, 3600 + 600
  /// = 4200. Otherwise the time is int.MaxValue and the method returns false.
  /// </summary>
  public bool GetDurabilityWithBonus(out int timeToBreak)
  {
    int duration = int.MaxValue;
    bool hasDurability = false;
    if (entity.Durability(entity.Level, out duration))
    {
      duration += DurabilityBonusValue;
      hasDurability = true;
    }
    timeToBreak = hasDurability ? duration : int.MaxValue;
    return hasDurability;
  }

  /// <summary>
  /// Sums each maintenance booth's bonus at that booth's level. Any other entity in the list adds
  /// 0.
  /// </summary>
  public void UpdateTotalDurabilityBonus()
  {
    int totalBonus = 0;

    for (int i = 0; i < durabilityBonuses.Count; i++)
    {
      int parkEntityDurabilityBonus = 0;
      // Check if the entity is a Mechanical Booth. If so, apply it's bonus. 
      if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(durabilityBonuses[i]))
        ((MaintenanceData)durabilityBonuses[i].parkEntityData).DurabilityBonus(durabilityBonuses[i].Level, out parkEntityDurabilityBonus);

      totalBonus += parkEntityDurabilityBonus;
    }

    DurabilityBonusValue = totalBonus;
  }

  public static bool CanBeAffectedByMechanicalBooths( ParkEntity parkEntity )
  {
    switch( parkEntity.parkEntityData.cardType )
    {
      case CardTypeEnum.Blueprint:
      case CardTypeEnum.BYO:
      case CardTypeEnum.FlatRide:
      case CardTypeEnum.Station:
        return true;
      default:
        return false;
    }
  }

  /// <summary>
  /// Rebuilds the list from every mechanical booth in the park. A booth counts only if it is
  /// connected to the entrance and within influence range, and each one that counts also registers
  /// this entity with its InfluenceBrick.
  /// </summary>
  public void UpdateListOfDurabilityBonusSources()
  {
    if ( !CanBeAffectedByMechanicalBooths( entity ) )
      return;

    durabilityBonuses.Clear();
    List<ParkEntity> mechanicalBooths = ParkManager.currentPark.GetAllMechanicalBooths();
    for (int j = 0; j < mechanicalBooths.Count; j++)
    {
      ParkEntity mechanicalBooth = mechanicalBooths[j];
      bool shouldContinue = false;

      if ( mechanicalBooth.ConnectedToEntrance && InfluenceBrick.IsWithinInfluenceRange(entity, mechanicalBooth))
      {
        AddDurabilityBonusSource(mechanicalBooth);
        mechanicalBooths[j].construction.GetBrick<InfluenceBrick>().AddToListOfMechanicallyEnhancingEntities(entity);
        shouldContinue = true;
      }

      if (!shouldContinue)
        RemoveDurabilityBonusSource(mechanicalBooth);
    }

    UpdateTotalDurabilityBonus();
  }

  /// <summary>
  /// Returns true only when a maintenance booth not already in the list is added.
  /// </summary>
  public bool AddDurabilityBonusSource(ParkEntity mechanicalBoothEntity)
  {
    // Check if the entity is a Mechanical Booth.
    bool isTypeOK = ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(mechanicalBoothEntity);

    // Check if the bonus source already exists. 
    if (!isTypeOK || durabilityBonuses.Contains(mechanicalBoothEntity))
      return false;

    durabilityBonuses.Add(mechanicalBoothEntity);
    return true;
  }

  /// <summary>
  /// Returns true only when a maintenance booth already in the list is removed.
  /// </summary>
  public bool RemoveDurabilityBonusSource(ParkEntity mechanicalBoothEntity)
  {
    // Check if the entity is a Mechanical Booth.
    bool isTypeOK = ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(mechanicalBoothEntity);

    // Check if the bonus source does not exists. 
    if (!isTypeOK || !durabilityBonuses.Contains(mechanicalBoothEntity))
      return false;

    durabilityBonuses.Remove(mechanicalBoothEntity);
    return true;
  }
}
