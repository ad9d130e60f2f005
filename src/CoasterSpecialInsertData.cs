using System;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// A track piece (loop, corkscrew...) placed on a coaster; it adds to the coaster's ratings.
/// </summary>
[Serializable]
public class CoasterSpecialInsertData : BaseCoasterPartData
{
    public CoasterTypeEnum coasterType;

    /// <summary>
    /// The piece's track file, as named in older coaster saves.
    /// </summary>
    public string file = string.Empty;

    public bool invertedSpline;

    /// <summary>
    /// Inversions the piece adds to the layout.
    /// </summary>
    public int inversion;

    /// <summary>
    /// How many may be placed in the park, per card level.
    /// </summary>
    public int[] placingLimitation = new int[0];

    public int[] excitement = new int[0];
    public int[] intensity = new int[0];
    public int[] nausea = new int[0];

    public bool Excitement(int level, out int result)
    {
        return LevelValue(excitement, level, 0, out result);
    }

    public bool Intensity(int level, out int result)
    {
        return LevelValue(intensity, level, 0, out result);
    }

    public bool Nausea(int level, out int result)
    {
        return LevelValue(nausea, level, 0, out result);
    }
}
