using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The level-up screen, opened with the level reached; it closes when the player taps. The
	/// player-level badge inside it shows the level it animates from.
	/// </summary>
	public class LevelUpView : BaseView
	{
		[SerializeField]
		private Text levelText;

		private int shownLevel;

		/// <summary>
		/// The level before the one shown; the player's level while none is shown.
		/// </summary>
		public int prevPlayerLevel
		{
			get { return shownLevel > 0 ? shownLevel - 1 : Account.Instance.PlayerLevel; }
		}

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			if (data is int)
			{
				shownLevel = (int)data;
				if (levelText)
				{
					levelText.text = shownLevel.ToString();
				}
			}
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_Close;
			base.TransitionIn(onInComplete);
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.LevelUp);
		}

		public void UI_Close()
		{
			ViewManager.Instance.RemoveView(ViewID.PlayerLevelUpCelebrationView);
		}
	}
}
