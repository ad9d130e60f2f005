/*
 * Removes the dialog by its view id from two paths: UpdateView receiving a close command, or
 * UI_Close, which the back button also calls.
 */
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The shop's detail dialog; it closes on its close command or the player's tap.
	/// </summary>
	public class ShopDetailsView : BaseView
	{
		public enum SHOP_DETAILS_DIALOG_COMMAND
		{
			CLOSE_DIALOG
		}

		public struct ShopDetailsViewCommandStruct
		{
			public SHOP_DETAILS_DIALOG_COMMAND command;
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_Close;
			base.TransitionIn(onInComplete);
		}

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			// Data of any other type leaves the dialog open. A default-constructed struct closes
			// it too, since CLOSE_DIALOG is the enum's first, zero-valued member.
			if (data is ShopDetailsViewCommandStruct && ((ShopDetailsViewCommandStruct)data).command == SHOP_DETAILS_DIALOG_COMMAND.CLOSE_DIALOG)
			{
				UI_Close();
			}
		}

		public void UI_Close()
		{
			ViewManager.Instance.RemoveView(ViewIDs.VIEW_ID_SHOP_DETAILS_DIALOG);
		}
	}
}
