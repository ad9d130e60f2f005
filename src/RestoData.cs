/*
 * Per-level food and hygiene values of a Resto card, each looked up through LevelValue with 0 as
 * default.
 */
using System;

[Serializable]
public class RestoData : CollectiblePEData
{
    public int[] food = new int[0];
    public int[] hygiene = new int[0];

    public bool Food(int level, out int result)
    {
        return LevelValue(food, level, 0, out result);
    }

    public bool Hygiene(int level, out int result)
    {
        return LevelValue(hygiene, level, 0, out result);
    }
}
