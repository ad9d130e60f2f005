using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// A friend's profile, opened from the social view with the friend's FriendInfo: name, level,
	/// and park value. Level and park value stay blank until the friend's data has come.
	/// </summary>
	public class FriendProfileView : BaseView
	{
		[SerializeField]
		private Text friendName;

		[SerializeField]
		private Text friendLevel;

		[SerializeField]
		private Text friendParkValue;

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_Close;
			base.TransitionIn(onInComplete);
		}

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			FriendInfo friend = data as FriendInfo;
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

		public void UI_Close()
		{
			ViewManager.Instance.RemoveView((byte)ViewType.FriendProfile);
		}
	}
}
