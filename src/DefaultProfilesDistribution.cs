using System.Collections.Generic;
using Evrivik.RCTM.Social;

/// <summary>
/// The mix of visitor kinds (kids, teens, adults) that enter the park, loaded once by Initialize
/// from the DefaultProfilesDistribution table.
/// </summary>
public static class DefaultProfilesDistribution
{
    public static List<DefaultProfileData> profiles = new List<DefaultProfileData>();

    public static void Initialize()
    {
        List<DefaultProfileData> loaded = GameDataManager.GetListFromDatabase<DefaultProfileData>("DefaultProfilesDistribution");
        profiles = loaded ?? new List<DefaultProfileData>();
    }
}
