using System;

namespace Evrivik.RCTM.Achievements
{
	/// <summary>
	/// The player's count towards one achievement tier, and whether the tier is reached.
	/// </summary>
	[Serializable]
	public class AchievementProgress
	{
		public string assetName = string.Empty;
		public AchievementState state = AchievementState.Hidden;
		public int value;

		public AchievementProgress()
		{
		}

		public AchievementProgress(string assetName)
		{
			this.assetName = assetName;
		}

		public string AssetName
		{
			get { return assetName; }
		}

		public AchievementState State
		{
			get { return state; }
			set { state = value; }
		}

		public int Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
	}
}
