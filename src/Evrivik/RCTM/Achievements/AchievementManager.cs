using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;

namespace Evrivik.RCTM.Achievements
{
	/// <summary>
	/// The player's progress on the achievements of the Achievements table. Progress comes from
	/// AchievementEvents.AchievementGoal events ({goal, amount}), the park's decoration and the
	/// coasters' ratings. The tiers of one achievement are reached in order: only the first tier
	/// not yet reached counts, and a tier starts from the count its previous tier ended with.
	/// Reaching a tier lights the HUD's check mark, unlocks the statue card named after it, and
	/// updates the achievements view when it is open.
	/// </summary>
	public class AchievementManager : IEventObserver
	{
		private static AchievementManager instance;

		private readonly Dictionary<string, AchievementProgress> progressByName = new Dictionary<string, AchievementProgress>();

		/// <summary>
		/// The achievements by goal, tiers in order.
		/// </summary>
		private Dictionary<AchievementGoalEnum, List<AchievementData>> achievementsByGoal;

		private bool isLoaded;

		public static AchievementManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AchievementManager();
				}
				return instance;
			}
		}

		private AchievementManager()
		{
			EventSystem.Register(this, typeof(AchievementEvents));
		}

		public IEnumerable<AchievementProgress> AllProgress
		{
			get { return progressByName.Values; }
		}

		public void Load()
		{
			progressByName.Clear();
			AchievementSaveData data = AchievementSaveData.LoadSaveData();
			if (data != null && data.progress != null)
			{
				for (int i = 0; i < data.progress.Count; i++)
				{
					AchievementProgress progress = data.progress[i];
					if (progress != null && !string.IsNullOrEmpty(progress.assetName))
					{
						progressByName[progress.assetName] = progress;
					}
				}
			}
			isLoaded = true;
			InitializeAchievementLists();
		}

		private void Save()
		{
			if (isLoaded)
			{
				AchievementSaveData.CreateSaveDataObject(this).Save();
			}
		}

		public void Dispose()
		{
			EventSystem.Unregister(this, typeof(AchievementEvents));
			instance = null;
		}

		/// <summary>
		/// The progress on that tier, or null when the player has none yet.
		/// </summary>
		public AchievementProgress GetAchievementProgress(string assetName)
		{
			AchievementProgress progress;
			if (assetName != null && progressByName.TryGetValue(assetName, out progress))
			{
				return progress;
			}
			return null;
		}

		/// <summary>
		/// Sorts the achievements by goal, and brings every tier's state in line with its count.
		/// </summary>
		public void InitializeAchievementLists()
		{
			achievementsByGoal = new Dictionary<AchievementGoalEnum, List<AchievementData>>();
			List<AchievementData> all = AchievementDatabase.AchievementsDatabase;
			for (int i = 0; i < all.Count; i++)
			{
				List<AchievementData> list;
				if (!achievementsByGoal.TryGetValue(all[i].achievementGoal, out list))
				{
					list = new List<AchievementData>();
					achievementsByGoal[all[i].achievementGoal] = list;
				}
				list.Add(all[i]);
			}
			foreach (List<AchievementData> list in achievementsByGoal.Values)
			{
				list.Sort((a, b) => a.tierNumber.CompareTo(b.tierNumber));
			}
			CheckAllStates();
		}

		/// <summary>
		/// Decoration around the park changed: the attractions' average decoration counts towards
		/// the decoration goal, as the best average reached.
		/// </summary>
		public void UpdateAverageDecorationData()
		{
			List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
			int total = 0;
			int count = 0;
			for (int i = 0; i < entities.Count; i++)
			{
				DecoratedBrick decoratedBrick = entities[i].construction.GetBrick<DecoratedBrick>();
				if (decoratedBrick != null)
				{
					total += decoratedBrick.TotalDecoration;
					count++;
				}
			}
			if (count > 0)
			{
				AddProgress(AchievementGoalEnum.AverageDecoration, total / count, true);
			}
		}

		/// <summary>
		/// A coaster was built or tested: its excitement, intensity and nausea count towards the
		/// coaster goals, as the best value reached.
		/// </summary>
		public void CheckCoasterAchievementsData(ParkEntity coaster)
		{
			CoasterBrick coasterBrick = coaster.construction.GetBrick<CoasterBrick>();
			AddProgress(AchievementGoalEnum.CoasterExcitement, coasterBrick.Excitement, true);
			AddProgress(AchievementGoalEnum.CoasterIntensity, coasterBrick.Intensity, true);
			AddProgress(AchievementGoalEnum.CoasterNausea, coasterBrick.Nausea, true);
		}

		public void HandleEvent(IComparable gameEvent, object data)
		{
			if (!(gameEvent is AchievementEvents) || (AchievementEvents)gameEvent != AchievementEvents.AchievementGoal)
			{
				return;
			}
			object[] values = data as object[];
			if (values == null || values.Length < 2 || !(values[0] is AchievementGoalEnum) || !(values[1] is int))
			{
				return;
			}
			AddProgress((AchievementGoalEnum)values[0], (int)values[1], false);
		}

		/// <summary>
		/// Adds to the first tier not yet reached of every achievement with that goal, or, for a
		/// best value, raises its count to the amount.
		/// </summary>
		private void AddProgress(AchievementGoalEnum goal, int amount, bool isBestValue)
		{
			if (!isLoaded || amount <= 0)
			{
				return;
			}
			if (achievementsByGoal == null)
			{
				InitializeAchievementLists();
			}
			List<AchievementData> list;
			if (!achievementsByGoal.TryGetValue(goal, out list))
			{
				return;
			}
			HashSet<string> chainsDone = new HashSet<string>();
			for (int i = 0; i < list.Count; i++)
			{
				AchievementData data = list[i];
				string chain = ChainName(data);
				if (chainsDone.Contains(chain))
				{
					continue;
				}
				AchievementProgress progress = GetOrCreateProgress(data);
				if (progress.State == AchievementState.Closed)
				{
					continue;
				}
				chainsDone.Add(chain);
				progress.Value = isBestValue ? Math.Max(progress.Value, amount) : progress.Value + amount;
				progress.State = AchievementState.InProgress;
				UpdateProgress(data, progress);
			}
			Save();
		}

		/// <summary>
		/// A tier's progress; a new one starts from the count of the tier before it.
		/// </summary>
		private AchievementProgress GetOrCreateProgress(AchievementData data)
		{
			AchievementProgress progress = GetAchievementProgress(data.assetName);
			if (progress == null)
			{
				progress = new AchievementProgress(data.assetName);
				AchievementProgress previous = GetAchievementProgress(TierName(data, data.tierNumber - 1));
				if (previous != null)
				{
					progress.Value = previous.Value;
				}
				progressByName[data.assetName] = progress;
			}
			return progress;
		}

		/// <summary>
		/// Closes a tier whose count reached its goal, carrying the count into the next tier, and
		/// reports the change to the HUD and the achievements view.
		/// </summary>
		private void UpdateProgress(AchievementData data, AchievementProgress progress)
		{
			bool closed = false;
			if (progress.State != AchievementState.Closed && data.goalValue > 0 && progress.Value >= data.goalValue)
			{
				progress.State = AchievementState.Closed;
				closed = true;
			}
			ViewManager.Instance.UpdateView(ViewID.AchievementsView, new object[] { progress, data.assetName });
			if (!closed)
			{
				return;
			}
			EventSystem.Dispatch(AchievementEvents.AchievementCheckMark, true);
			UnlockCard(data);
			AchievementData next = AchievementDatabase.GetAchievementData(TierName(data, data.tierNumber + 1));
			if (next != null)
			{
				AchievementProgress nextProgress = GetOrCreateProgress(next);
				if (nextProgress.State != AchievementState.Closed)
				{
					nextProgress.Value = Math.Max(nextProgress.Value, progress.Value);
					nextProgress.State = AchievementState.InProgress;
					UpdateProgress(next, nextProgress);
				}
			}
		}

		/// <summary>
		/// The statue card that a reached achievement unlocks joins the player's cards.
		/// </summary>
		private static void UnlockCard(AchievementData data)
		{
			BaseCardData card = CardInventory.Instance.GetCardOfAchievementUnlock(data.assetName);
			if (card == null || card.GetCard() != null)
			{
				return;
			}
			CardInventory.Instance.AddCard(new Card(card, 1));
			CardInventory.Instance.SaveCardInventory();
		}

		private void CheckAllStates()
		{
			if (!isLoaded)
			{
				return;
			}
			bool changed = false;
			foreach (AchievementProgress progress in new List<AchievementProgress>(progressByName.Values))
			{
				AchievementData data = AchievementDatabase.GetAchievementData(progress.assetName);
				if (data != null && progress.State != AchievementState.Closed && data.goalValue > 0 && progress.Value >= data.goalValue)
				{
					UpdateProgress(data, progress);
					changed = true;
				}
			}
			if (changed)
			{
				Save();
			}
		}

		/// <summary>
		/// The name shared by the tiers of one achievement: the asset name without its tier number.
		/// </summary>
		private static string ChainName(AchievementData data)
		{
			string suffix = data.tierNumber.ToString();
			if (data.assetName.EndsWith(suffix, StringComparison.Ordinal))
			{
				return data.assetName.Substring(0, data.assetName.Length - suffix.Length);
			}
			return data.assetName;
		}

		private static string TierName(AchievementData data, int tier)
		{
			return ChainName(data) + tier;
		}
	}
}
