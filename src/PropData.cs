/*
 * A prop card's decoration values per level, looked up through LevelValue.
 */
using System;

[Serializable]
public class PropData : InfluenceablePEData
{
    public int[] decoration = new int[0];

    public bool Decoration(int level, out int result)
    {
        return LevelValue(decoration, level, 0, out result);
    }
}
