/*
 * Per-level fun values of a shop card, read through LevelValue.
 */
using System;

[Serializable]
public class ShopData : CollectiblePEData
{
    public int[] fun = new int[0];

    public bool Fun(int level, out int result)
    {
        return LevelValue(fun, level, 0, out result);
    }
}
