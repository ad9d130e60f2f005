using System;

[Serializable]
public class MaintenanceData : InfluenceablePEData
{
    /// <summary>
    /// Minutes added to the durability of the rides in range, per card level.
    /// </summary>
    public int[] durabilityBonus = new int[0];

    public bool DurabilityBonus(int level, out int result)
    {
        return LevelValue(durabilityBonus, level, 0, out result);
    }
}
