using Evrivik.RCTM.Social;

/// <summary>
/// Timing and simulation constants, loaded once by Initialize from the SimulationParameters table.
/// </summary>
public static class SimulationParameters
{
    private static SimulationParameterData data = new SimulationParameterData();

    public static void Initialize()
    {
        SimulationParameterData loaded = GameDataManager.GetInstanceFromDatabase<SimulationParameterData>("SimulationParameters");
        if (loaded != null)
        {
            data = loaded;
        }
    }

    /// <summary>
    /// Minutes between two connection checks (and cloud saves) while in the park.
    /// </summary>
    public static float GetInternetConnectionCheckTimeInMinutes()
    {
        return data.internetConnectionCheckTimeInMinutes;
    }

    /// <summary>
    /// Hours between two free daily packs.
    /// </summary>
    public static float GetDailyRewardTimeIntervalInHours()
    {
        return data.dailyRewardTimeIntervalInHours;
    }

    /// <summary>
    /// Minutes between two video packs.
    /// </summary>
    public static float GetVideoRewardTimeIntervalInMinutes()
    {
        return data.videoRewardTimeIntervalInMinutes;
    }

    /// <summary>
    /// Minutes away from the game after which the park is reloaded on return.
    /// </summary>
    public static float GetForceReloadDeltaTimeInMinutes()
    {
        return data.forceReloadDeltaTimeInMinutes;
    }

    /// <summary>
    /// The park entrance ticket price of a new park.
    /// </summary>
    public static int GetDefaultStartingPriceValue()
    {
        return data.defaultStartingPriceValue;
    }

    /// <summary>
    /// The satisfaction emoticon index for a satisfaction between 0 and 1: the number of thresholds
    /// reached, 0 for the lowest.
    /// </summary>
    public static int GetPeepOverallSatisfactionIndex(float satisfaction)
    {
        int index = 0;
        float[] thresholds = data.peepOverallSatisfactionThresholds;
        if (thresholds != null)
        {
            for (int i = 0; i < thresholds.Length; i++)
            {
                if (satisfaction >= thresholds[i])
                {
                    index = i + 1;
                }
            }
        }
        return index;
    }
}
