using System;

/// <summary>
/// The save of one park entity, part of the park's save: which card it is, where it stands and
/// how it turns, its state, and the figures of the last simulation.
/// </summary>
[Serializable]
public class ParkEntitySaveData
{
    public string identificationName = string.Empty;

    /// <summary>
    /// The block of the entity's lowest corner.
    /// </summary>
    public int positionX;
    public int positionY;

    /// <summary>
    /// ParkConstants.RotationAngleMultiplier as a number.
    /// </summary>
    public int rotation;

    public int instanceNumber = -1;
    public string entityName = string.Empty;
    public bool isOpen = true;
    public bool isBroken;

    /// <summary>
    /// Cash waiting to be collected, and when the storage became full (JsonUtilityX string, empty
    /// while it is not full).
    /// </summary>
    public float storedCash;
    public string lastStorageFullDateTimeString = string.Empty;

    public float peepsPerHourPresimulation;
    public int numRequestsPresimulation;
    public float cashFlowPresimulation;
    public float loadPresimulation;
    public float avgSatisfaction;
}
