namespace Evrivik.RCTM.Social
{
	/// <summary>
	/// The tabs of the social view, by button index; each name is also the tag of the rows shown
	/// under it.
	/// </summary>
	public enum SocialViewFilters
	{
		Friends = 0,
		GlobalLeaderboard = 1,
		LocalLeaderboard = 2
	}
}
