using System;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// The station of a coaster: its footprint, height, load and cash storage.
/// </summary>
[Serializable]
public class CoasterStationData : CollectiblePEData
{
    public CoasterTypeEnum coasterType;
}
