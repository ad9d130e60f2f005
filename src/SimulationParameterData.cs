using System;

/// <summary>
/// The single row of the SimulationParameters table.
/// </summary>
[Serializable]
public class SimulationParameterData
{
    public float internetConnectionCheckTimeInMinutes;
    public float dailyRewardTimeIntervalInHours;
    public float videoRewardTimeIntervalInMinutes;
    public float forceReloadDeltaTimeInMinutes;
    public int defaultStartingPriceValue;

    /// <summary>
    /// Satisfaction fractions (0-1), in rising order, at which the overall satisfaction index
    /// steps up: the index is the number of thresholds the satisfaction has reached.
    /// </summary>
    public float[] peepOverallSatisfactionThresholds = new float[0];
}
