namespace Evrivik.RCTM.Social
{
	/// <summary>
	/// The network a friend was found through.
	/// </summary>
	public enum SocialNetworkType
	{
		Facebook,
		GamingNetwork
	}
}
