using System;

/// <summary>
/// A row of the DefaultProfilesDistribution table: a kind of visitor and its share of new
/// visitors.
/// </summary>
[Serializable]
public class DefaultProfileData
{
    public string profile = string.Empty;
    public float percentage;
}
