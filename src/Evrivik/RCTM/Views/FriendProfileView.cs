using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// A friend's profile, opened from the social view with the friend's FriendInfo: name, level,
	/// and park value. Level and park value stay blank until the friend's data has come. The send
	/// button, shown while the friend can be gifted, sends the friend a card pack.
	/// </summary>
	public class FriendProfileView : BaseView
	{
		[SerializeField]
		private Text friendName;

		[SerializeField]
		private Text friendLevel;

		[SerializeField]
		private Text friendParkValue;

		[SerializeField]
		private Button sendGiftButton;

		private FriendInfo friend;
		private bool sendingGift;
		private float nextGiftRefreshTime;

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_Close;
			base.TransitionIn(onInComplete);
		}

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			friend = data as FriendInfo;
			RefreshSendGiftButton();
			if (friend == null)
			{
				return;
			}
			if (friendName)
			{
				friendName.text = friend.Name;
			}
			if (friendLevel)
			{
				friendLevel.text = friend.Level >= 0 ? friend.Level.ToString() : string.Empty;
			}
			if (friendParkValue)
			{
				friendParkValue.text = friend.ParkValue >= 0f ? Localization.Instance.StringFormatParkValue(friend.ParkValue) : string.Empty;
			}
		}

		public void Update()
		{
			// As in the friends list, the gift timer runs out without any event: polled once a second.
			if (Time.time >= nextGiftRefreshTime)
			{
				RefreshSendGiftButton();
				nextGiftRefreshTime = Time.time + 1f;
			}
		}

		/// <summary>
		/// Sends the friend a card pack. Once the server has sent it, the gift is recorded at the
		/// server's time, so the friend can't be gifted again before the gifting timer has passed.
		/// </summary>
		public void UI_SendGift()
		{
			PlayerGiftingInfo giftingInfo = SocialInventoryManager.Instance.PlayerGiftingInfo;
			if (sendingGift || !giftingInfo.CanGiftPlayer(friend))
			{
				return;
			}
			sendingGift = true;
			RefreshSendGiftButton();
			string friendID = friend.PlayfabInfo.FriendPlayFabId;
			SocialInventoryManager.Instance.GiftCardPack(friendID, () =>
			{
				giftingInfo.AddPlayerGifted(friendID, TimeManager.Instance.GetDateTime());
				sendingGift = false;
				RefreshSendGiftButton();
			}, () =>
			{
				sendingGift = false;
				RefreshSendGiftButton();
			});
		}

		private void RefreshSendGiftButton()
		{
			if (sendGiftButton)
			{
				sendGiftButton.gameObject.SetActive(!sendingGift && SocialInventoryManager.Instance.PlayerGiftingInfo.CanGiftPlayer(friend));
			}
		}

		public void UI_Close()
		{
			ViewManager.Instance.RemoveView((byte)ViewType.FriendProfile);
		}
	}
}
