using System;

/// <summary>
/// A station modifier: adds cash storage to the coaster's station.
/// </summary>
[Serializable]
public class CoasterStationModifierData : BaseCoasterPartData
{
    public int[] bonusStorage = new int[0];

    public bool GetBonusStorage(int level, out int result)
    {
        return LevelValue(bonusStorage, level, 0, out result);
    }
}
