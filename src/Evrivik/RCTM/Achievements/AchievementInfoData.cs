using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Achievements
{
	/// <summary>
	/// A row of the achievements view: the achievement's text, its count against the goal, a
	/// progress bar, and a check once it is reached. A medal achievement has several tiers; its
	/// row moves on to the next tier once one is reached.
	/// </summary>
	public class AchievementInfoData : MonoBehaviour
	{
		[SerializeField]
		private Text title;

		[SerializeField]
		private Text progressText;

		[SerializeField]
		private Image progressBar;

		[SerializeField]
		private GameObject completed;

		[SerializeField]
		private Text tierText;

		private AchievementData achievementData;

		public string AssetName
		{
			get { return achievementData != null ? achievementData.assetName : string.Empty; }
		}

		public string Filter
		{
			get { return achievementData != null ? achievementData.filter : string.Empty; }
		}

		/// <summary>
		/// True for an achievement with more than one tier.
		/// </summary>
		public bool IsMedalAchievement
		{
			get { return achievementData != null && (achievementData.tierNumber > 1 || !AchievementDatabase.IsLastTier(achievementData.assetName)); }
		}

		public void SetAchievementInfo(AchievementData data)
		{
			achievementData = data;
			if (title)
			{
				title.text = string.Format(Localization.Instance.GetLocalizedString(data.locId), Localization.Instance.StringFormatGameCurrency(data.goalValue));
			}
			if (tierText)
			{
				tierText.text = IsMedalAchievement ? data.tierNumber.ToString() : string.Empty;
			}
		}

		public void SetProgress(AchievementProgress progress)
		{
			SetProgressState(progress.State, progress.Value);
		}

		public void SetProgressState(AchievementState state, int value)
		{
			int goal = achievementData != null ? achievementData.goalValue : 0;
			bool isClosed = state == AchievementState.Closed;
			int shown = goal > 0 ? Mathf.Min(value, goal) : value;
			if (progressText)
			{
				progressText.text = Localization.Instance.StringFormatGameCurrency(shown) + " / " + Localization.Instance.StringFormatGameCurrency(goal);
			}
			if (progressBar)
			{
				progressBar.fillAmount = isClosed ? 1f : (goal > 0 ? Mathf.Clamp01((float)value / goal) : 0f);
			}
			if (completed)
			{
				completed.SetActive(isClosed);
			}
		}
	}
}
