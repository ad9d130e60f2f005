using System;

/// <summary>
/// A train modifier: adds riders; identificationName is also the name of the train prefab.
/// </summary>
[Serializable]
public class CoasterTrainModifierData : BaseCoasterPartData
{
    public int[] bonusMaxCapacity = new int[0];

    public bool GetBonusMaxCapacity(int level, out int result)
    {
        return LevelValue(bonusMaxCapacity, level, 0, out result);
    }
}
