namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The notice that the game needs the internet; the social manager opens and closes it.
	/// </summary>
	public class WifiConnectionRequiredView : BaseView
	{
	}
}
