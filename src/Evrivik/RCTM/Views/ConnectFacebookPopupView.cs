/*
 * Closes the popup first, then toggles the Facebook connection only if it isn't already connected,
 * so a tap while connected just closes it. The back button closes it too.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// Invites the player to connect to Facebook to find friends.
	/// </summary>
	public class ConnectFacebookPopupView : BaseView
	{
		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_Close;
			base.TransitionIn(onInComplete);
		}

		public void UI_Connect()
		{
			UI_Close();
			if (!SocialPlatformsManager.Instance.IsFacebookConnected())
			{
				SocialPlatformsManager.Instance.ToggleFacebookConnectionStatus();
			}
		}

		public void UI_Close()
		{
			ViewManager.Instance.RemoveView(ViewRegistry.CONNECT_FACEBOOK_POPUP);
		}
	}
}
