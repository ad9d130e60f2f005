using System;

/// <summary>
/// A row of the Seasonals table: a seasonal event ("Xmas"...) and when it runs.
/// </summary>
[Serializable]
public class SeasonalEventData
{
	public string seasonal = string.Empty;
	public string startDateTime = string.Empty;
	public string endDateTime = string.Empty;
}
