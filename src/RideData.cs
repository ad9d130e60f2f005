using System;

[Serializable]
public class RideData : CollectiblePEData
{
    public int[] intensity = new int[0];
    public int[] excitement = new int[0];
    public int[] nausea = new int[0];

    /// <summary>
    /// Minutes the ride runs before it breaks, per card level.
    /// </summary>
    public int[] durability = new int[0];

    public bool Intensity(int level, out int result)
    {
        return LevelValue(intensity, level, 0, out result);
    }

    public bool Excitement(int level, out int result)
    {
        return LevelValue(excitement, level, 0, out result);
    }

    public bool Nausea(int level, out int result)
    {
        return LevelValue(nausea, level, 0, out result);
    }

    /// <summary>
    /// With no durability data the ride never breaks: false and int.MaxValue.
    /// </summary>
    public bool Durability(int level, out int result)
    {
        return LevelValue(durability, level, int.MaxValue, out result);
    }
}
