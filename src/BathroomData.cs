/*
 * A bathroom card row whose per-level hygiene and capacity arrays are read through the shared
 * clamped LevelValue lookup.
 */
using System;

[Serializable]
public class BathroomData : BaseParkEntityData
{
    public int[] hygiene = new int[0];
    public int[] maxCapacity = new int[0];

    /// <summary>
    /// Level 5 on a three-entry array reads the last entry; an empty array gives false and 0.
    /// </summary>
    public bool Hygiene(int level, out int result)
    {
        return LevelValue(hygiene, level, 0, out result);
    }

    public bool MaxCapacity(int level, out int result)
    {
        return LevelValue(maxCapacity, level, 0, out result);
    }
}
