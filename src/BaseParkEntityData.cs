using System;

/// <summary>
/// A card that is placed in the park as an entity of its own (rides, shops, restaurants, props,
/// utilities and coaster stations).
/// </summary>
[Serializable]
public class BaseParkEntityData : BaseCardData
{
    public int placingCost;

    /// <summary>
    /// How many of this entity may be placed, per card level (index 0 is level 1). An empty array
    /// means no limit.
    /// </summary>
    public int[] placingLimitation = new int[0];

    /// <summary>
    /// Footprint in blocks.
    /// </summary>
    public int width = 1;
    public int length = 1;

    /// <summary>
    /// Height in blocks.
    /// </summary>
    public int height = 1;
}
