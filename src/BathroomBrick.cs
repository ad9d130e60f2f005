/*
 * Holds a park entity and its bathroom data as a component of the entity's construction. The copy
 * constructor shares the source's entity and data. Loading save data changes nothing.
 */
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.DeLorean;
using UnityEngine;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;

public class BathroomBrick : Brick
{
  public ParkEntity entity;
  public BathroomData data;


  public BathroomBrick( ParkEntityConstruction construction, ParkEntity entity, BathroomData data )
    : base( construction )
  {
    this.entity = entity;
    this.data = data;
  }


  public BathroomBrick( BathroomBrick brick )
    : base( brick.entity.construction )
  {
    this.entity = brick.entity;
    this.data = brick.data;
  }

  public override void LoadDatafromSaveData( ParkEntitySaveData peSaveData )
  {
  }
}
