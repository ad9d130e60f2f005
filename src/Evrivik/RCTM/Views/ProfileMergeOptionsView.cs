using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The choice between the game saved on this device and the one saved on the server, when they
	/// differ after signing in: each side shows its level, park value, coins and tickets, and the
	/// player keeps one.
	/// </summary>
	public class ProfileMergeOptionsView : BaseView
	{
		[SerializeField]
		private Text localLevel;

		[SerializeField]
		private Text localParkValue;

		[SerializeField]
		private Text localCoins;

		[SerializeField]
		private Text localTickets;

		[SerializeField]
		private Text serverLevel;

		[SerializeField]
		private Text serverParkValue;

		[SerializeField]
		private Text serverCoins;

		[SerializeField]
		private Text serverTickets;

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			SocialPlatformsManager manager = SocialPlatformsManager.Instance;
			Show(manager.PlayerBasicInfo, localLevel, localParkValue, localCoins, localTickets);
			Show(manager.OnlinePlayerBasicInfo, serverLevel, serverParkValue, serverCoins, serverTickets);
		}

		/// <summary>
		/// Keeps the game of this device and sends it to the server.
		/// </summary>
		public void UI_TakeLocalSave()
		{
			ViewManager.Instance.RemoveView(ViewID.ProfileMergeOptionsView);
			SocialPlatformsManager.Instance.TakeLocalSaveGameOnFacebookConnected();
		}

		/// <summary>
		/// Replaces the game of this device with the server's, and reloads the park.
		/// </summary>
		public void UI_TakeServerSave()
		{
			ViewManager.Instance.RemoveView(ViewID.ProfileMergeOptionsView);
			SocialPlatformsManager.Instance.TakeServerSaveGameOnFacebookConnected();
		}

		private static void Show(PlayerBasicInfo info, Text level, Text parkValue, Text coins, Text tickets)
		{
			if (info == null)
			{
				return;
			}
			Localization localization = Localization.Instance;
			if (level)
			{
				level.text = info.Level.ToString();
			}
			if (parkValue)
			{
				parkValue.text = localization.StringFormatParkValue(info.ParkValue);
			}
			if (coins)
			{
				coins.text = localization.StringFormatGameCurrency(info.Coins);
			}
			if (tickets)
			{
				tickets.text = localization.StringFormatGameCurrency(info.Tickets);
			}
		}
	}
}
