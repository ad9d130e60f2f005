namespace Evrivik.RCTM.Achievements
{
	/// <summary>
	/// An achievement not yet started (listed only if visible), being worked on, or reached.
	/// </summary>
	public enum AchievementState
	{
		Hidden,
		InProgress,
		Closed
	}
}
