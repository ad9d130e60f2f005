/// <summary>
/// Where a mission slot stands: just given, progressing, done and waiting for its reward, or
/// rewarded.
/// </summary>
public enum MissionState
{
	Created,
	InProgress,
	Resolved,
	Closed
}
