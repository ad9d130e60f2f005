using System;

/// <summary>
/// One special insert of a saved coaster: its card and the range of spline points it covers
/// (inclusive).
/// </summary>
[Serializable]
public class SpecialtyPieceSaveData
{
    public string identificationName = string.Empty;
    public int startIndex;
    public int endIndex;
}
