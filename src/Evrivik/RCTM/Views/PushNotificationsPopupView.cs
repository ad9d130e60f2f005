using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Player;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// Asks the player to allow notifications. Accepting asks the device; either answer is kept on
	/// the account so the question is not rescheduled.
	/// </summary>
	public class PushNotificationsPopupView : BaseView
	{
		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_Dismiss;
			PlayerNotificationPopupManager.Instance.IsShowingPushNotPopup = true;
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			PlayerNotificationPopupManager.Instance.IsShowingPushNotPopup = false;
			base.TransitionOut(onOutComplete);
		}

		public void UI_Accept()
		{
			Account.Instance.HasAskedForPushNotifications = true;
			Account.Instance.HasRescheduledNotifPopup = false;
			NotificationsManager.Instance.SetNotificationPermissions();
			Close();
		}

		public void UI_Dismiss()
		{
			Account.Instance.HasDismissedNotifications = true;
			Account.Instance.HasRescheduledNotifPopup = false;
			Close();
		}

		private void Close()
		{
			ViewManager.Instance.RemoveView(ViewRegistry.PUSH_NOTIFICATIONS_POPUP);
		}
	}
}
