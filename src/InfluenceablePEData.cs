using System;

/// <summary>
/// A park entity that acts on the entities within its range (props, maintenance, information and
/// janitor booths).
/// </summary>
[Serializable]
public class InfluenceablePEData : BaseParkEntityData
{
    /// <summary>
    /// Range in blocks, per card level.
    /// </summary>
    public int[] range = new int[0];

    public bool Range(int level, out int result)
    {
        return LevelValue(range, level, 0, out result);
    }
}
