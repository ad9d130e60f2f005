using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

namespace Evrivik.RCTM.Achievements
{
	/// <summary>
	/// The saved achievement progress, one entry per tier the player has worked on.
	/// </summary>
	[Serializable]
	public class AchievementSaveData : SaveData<AchievementManager, AchievementSaveData>
	{
		public List<AchievementProgress> progress = new List<AchievementProgress>();

		protected override void FillSaveDataObject(AchievementManager owner)
		{
			progress = new List<AchievementProgress>(owner.AllProgress);
		}
	}
}
