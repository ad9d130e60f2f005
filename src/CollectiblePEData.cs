using System;

/// <summary>
/// A park entity that takes visitors and stores the cash they pay until it is collected.
/// </summary>
[Serializable]
public class CollectiblePEData : BaseParkEntityData
{
    public int[] maxCapacity = new int[0];
    public int[] storage = new int[0];

    /// <summary>
    /// Visitors served at once, for a 1-based card level clamped to the table.
    /// </summary>
    public bool MaxCapacity(int level, out int result)
    {
        return LevelValue(maxCapacity, level, 0, out result);
    }

    /// <summary>
    /// Cash the entity can hold before it must be collected, for a 1-based card level.
    /// </summary>
    public bool Storage(int level, out int result)
    {
        return LevelValue(storage, level, 0, out result);
    }
}
