namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The park's bottom menu bar, taken away while a full-screen view is open. Its buttons are
	/// the HUD's; the bar itself holds nothing.
	/// </summary>
	public class MainMenuView : BaseView
	{
	}
}
