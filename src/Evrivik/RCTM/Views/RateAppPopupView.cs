using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// Asks the player to rate the game. Rating or declining ends the asking; "later" asks again at
	/// a later level.
	/// </summary>
	public class RateAppPopupView : BaseView
	{
		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_Later;
			PlayerNotificationPopupManager.Instance.IsShowingRatePopup = true;
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			PlayerNotificationPopupManager.Instance.IsShowingRatePopup = false;
			base.TransitionOut(onOutComplete);
		}

		public void UI_Rate()
		{
			PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = true;
			Close();
		}

		public void UI_Never()
		{
			PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = true;
			Close();
		}

		public void UI_Later()
		{
			Close();
		}

		private void Close()
		{
			ViewManager.Instance.RemoveView(ViewRegistry.RATE_APP_POPUP);
		}
	}
}
