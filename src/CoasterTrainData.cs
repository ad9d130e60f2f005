using System;

/// <summary>
/// A coaster's train; identificationName is also the name of the train prefab.
/// </summary>
[Serializable]
public class CoasterTrainData : BaseCoasterPartData
{
    public int[] maxCapacity = new int[0];

    public bool MaxCapacity(int level, out int result)
    {
        return LevelValue(maxCapacity, level, 0, out result);
    }
}
