/*
 * Base component of a construction; GetBrick finds sibling bricks through it, and loading save
 * data does nothing by default.
 */
using UnityEngine;

public class Brick
{
  private ParkEntityConstruction construction;

  public Brick( ParkEntityConstruction construction )
  {
    this.construction = construction;
  }

  public virtual void LoadDatafromSaveData( ParkEntitySaveData peSaveData )
  {
  }

  public T GetBrick<T>() where T : Brick
  {
    return this.construction.GetBrick<T>();
  }
}
