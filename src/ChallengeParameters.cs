using System;

/// <summary>
/// The ChallengeParameters table's one row: whether challenges run, the level they unlock at, how
/// long each lasts (a new one starts every period, counted from startDateTime, taking the
/// Challenges rows in turn) and how many hours before the end the countdown turns red.
/// </summary>
[Serializable]
public class ChallengeParameters
{
	public bool isActive;
	public int levelMin = 1;
	public float durationHours = 168f;
	public string startDateTime = "2018-01-01T00:00:00Z";
	public float redWarning = 12f;
}
