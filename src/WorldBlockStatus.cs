// The supports code names this status NodeStatus; it is the same enum.
global using NodeStatus = WorldBlockStatus;

/// <summary>
/// What stands on a block of the park grid: nothing (grass), a path, or something that blocks it
/// (an entity, or a fence).
/// </summary>
public enum WorldBlockStatus
{
	Free = 0,
	Path = 1,
	Blocked = 2
}
