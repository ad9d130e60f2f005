/*
 * Lists achievements as cards sorted into filter tabs. On start it creates one card for each
 * first-tier achievement that is visible or has non-hidden progress, places the cards under a
 * viewport and shows only those matching the selected filter. Medal achievements whose tier is
 * closed advance to show a later tier's info and progress. Opening the view switches the HUD to
 * info-only, removes the purchase and menu HUDs and cleans memory; closing restores the menu
 * views. Progress updates arrive through UpdateView as an object array and refresh the matching
 * cards.
 */
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    public class AchievementsView : BaseView
    {
        #region Data
        /// <summary>
        /// Resources path of the card prefab, which Awake loads once.
        /// </summary>
        private const string prefabFilePath = "Achievements/AchievementInfoData";
        [SerializeField]
        private CategoryButton[] categoryButtons;

        [SerializeField]
        private Transform containerViewport;

        private GameObject achievementInfoPrefab;

        /// <summary>
        /// Filter names assigned to the category buttons by index, so the first button gets the
        /// first name.
        /// </summary>
        private string[] filters = new[] { "Park", "Coaster" };

        private string currentFilter;
        private const string DefaultFilter = "Park";

        /// <summary>
        /// Cards created by AchievementsInit, in database order.
        /// </summary>
        private List<AchievementInfoData> achievementItems = new List<AchievementInfoData>();
        #endregion

        #region Unity Methods
        private void Awake()
        {
            if (achievementInfoPrefab == null)
            {
                achievementInfoPrefab = Resources.Load<GameObject>(prefabFilePath);
            }
        }

        private void Start()
        {
            // init filters data
            currentFilter = DefaultFilter;
            // Filters must be assigned before SetSelectedFilterUI, because it reads each button's
            // buildMenuCategory.
            InitFilters();
            SetSelectedFilterUI(currentFilter);

            AchievementsInit();

        }
        #endregion

        #region BaseView Stuff

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The handler is set before base.TransitionIn so that the base registers it for the
            // back button as the view comes in.
            OnBackButtonPressed = UI_CloseView;
            base.TransitionIn(onInComplete);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1);

            var viewManager = ViewManager.Instance;

            viewManager.UpdateView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
            if (viewManager.IsActiveView(ViewID.PurchaseItemsView))
            {
                viewManager.RemoveView(ViewID.PurchaseItemsView, null, false);
            }
            viewManager.RemoveView(ViewID.MenuHUDView, null, false);

            EventSystem.Dispatch(GameStateEvent.CleanUIGameState);

            MemoryCleaner.CleanMemory();
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1);

            base.TransitionOut(onOutComplete);
        }

        public void UI_CloseView()
        {
            ViewManager viewManager = ViewManager.Instance;
            viewManager.RemoveView(ViewID.AchievementsView, null, false);

            // The menu background is added only if it is missing, while the menu HUD removed in
            // TransitionIn is always added back.
            if (!viewManager.IsActiveView(ViewID.MenuBackgroundView))
            {
                viewManager.AddView(ViewID.MenuBackgroundView);
            }
            viewManager.AddView(ViewID.MenuHUDView);

            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        #endregion

        #region Achievements

        public void SetSpecificAchievementProgress(AchievementProgress progress, string assetName)
        {
            int achievementItemsCount = achievementItems.Count;
            for (int i = 0; i < achievementItemsCount; i++)
            {
                // Every card with that asset name is updated; the loop does not stop at the first
                // match.
                if (achievementItems[i].AssetName == assetName)
                {
                    AchievementInfoData infoData = achievementItems[i];
                    var achievement = AchievementDatabase.GetAchievementData(assetName);
                    // The progress is applied to the card before SetNextMedalAchievement may
                    // replace its info with a later tier.
                    achievementItems[i].SetProgress(progress);
                    if (achievement != null)
                    {
                        SetNextMedalAchievement(infoData, progress, achievement);
                    }
                }
            }
        }

        private void AchievementsInit()
        {
            // fill achievements items
            int dataLength = AchievementDatabase.Achievements.Count;
            for (int i = 0; i < dataLength; i++)
            {
                AchievementData data = AchievementDatabase.AchievementsDatabase[i];
                var progress = AchievementManager.Instance.GetAchievementProgress(data.assetName);
                // Only first-tier entries get a card; later tiers are shown by advancing that
                // card.
                if (data.tierNumber > 1)
                {
                    continue;
                }
                // A hidden achievement gets a card only once it has progress in a state other than
                // Hidden.
                if (!data.visible && (progress == null || progress.State == AchievementState.Hidden))
                {
                    continue;
                }

                AchievementInfoData infoData = Instantiate(achievementInfoPrefab).GetComponent<AchievementInfoData>();
                infoData.SetAchievementInfo(data);

                if (progress != null)
                {
                    infoData.SetProgress(progress);
                    SetNextMedalAchievement(infoData, progress, data);
                }
                else
                {
                    // Without stored progress the card starts in progress at 0.
                    infoData.SetProgressState(AchievementState.InProgress, 0);
                }

                achievementItems.Add(infoData);

                infoData.transform.SetParent(containerViewport, false);
                // Cards outside the current filter are created inactive rather than skipped, so
                // switching tabs only toggles them.
                infoData.gameObject.SetActive(data.filter == currentFilter);
            }
        }

        private void SetNextMedalAchievement(AchievementInfoData infoData, AchievementProgress progress,
            AchievementData achievement)
        {
            // The next-tier search runs over a copy of the database list.
            List<AchievementData> achievemnts = new List<AchievementData>(AchievementDatabase.AchievementsDatabase);
            // Advances at most two tiers: the card moves to the next tier only if the current tier
            // is closed, and once more only if that tier is also closed.
            if (infoData.IsMedalAchievement && TryGetNextMedalAchievement(achievement, achievemnts, out AchievementData nextStepAchievement))
            {
                infoData.SetAchievementInfo(nextStepAchievement);
                var nextProgress = AchievementManager.Instance.GetAchievementProgress(nextStepAchievement.assetName);
                if (nextProgress != null)
                {
                    infoData.SetProgress(nextProgress);
                }
                else
                {
                    // A tier with no stored progress gets a new progress record carrying the base
                    // achievement's value, so the card keeps the value already reached.
                    nextProgress = new AchievementProgress(nextStepAchievement.assetName);
                    nextProgress.Value = progress.Value;
                    infoData.SetProgress(nextProgress);
                }

                if (TryGetNextMedalAchievement(nextStepAchievement, achievemnts, out nextStepAchievement))
                {
                    infoData.SetAchievementInfo(nextStepAchievement);
                    nextProgress = AchievementManager.Instance.GetAchievementProgress(nextStepAchievement.assetName);
                    if (nextProgress != null)
                    {
                        infoData.SetProgress(nextProgress);
                    }
                    else
                    {
                        nextProgress = new AchievementProgress(nextStepAchievement.assetName);
                        nextProgress.Value = progress.Value;
                        infoData.SetProgress(nextProgress);
                    }
                }
            }
        }

        private bool TryGetNextMedalAchievement(AchievementData currentData, List<AchievementData> achievements, out AchievementData data)
        {
            var currentDataProgress = AchievementManager.Instance.GetAchievementProgress(currentData.assetName);

            if (currentDataProgress != null && currentDataProgress.State == AchievementState.Closed)
            {
                // Builds the next tier's name by replacing the last character of the asset name
                // with tierNumber + 1, so Coins1 at tier 1 gives Coins2; the first name containing
                // it is taken.
                string nextAchievementSearch = currentData.assetName.Remove(currentData.assetName.Length - 1, 1) + (currentData.tierNumber + 1);
                int achievementsCount = achievements.Count;

                for (int i = 0; i < achievementsCount; i++)
                {
                    if (achievements[i].assetName.Contains(nextAchievementSearch))
                    {
                        data = achievements[i];
                        return true;
                    }
                }
            }

            // On failure, data is a new instance rather than null.
            data = new AchievementData();
            return false;
        }
        #endregion

        #region Category

        public void OnFilterSelected(string filter)
        {
            currentFilter = filter;

            // The tab sound is skipped while another sound effect is playing.
            if (!SoundManager.Instance.IsSoundFXPlaying())
            {
                 SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1);
            }
            SetSelectedFilterUI(currentFilter);
            SetItemsVisibility(currentFilter);
        }

        private void InitFilters()
        {
            int buttonLength = categoryButtons.Length;
            for (int i = 0; i < buttonLength; i++)
            {
                categoryButtons[i].buildMenuCategory = new BuildMenuFilter();
                categoryButtons[i].buildMenuCategory.filter = filters[i];
            }
        }

        private void SetSelectedFilterUI(string filter)
        {
            int buttonLength = categoryButtons.Length;
            for (int i = 0; i < buttonLength; i++)
            {
                // Each button is highlighted only when its filter equals the selected one.
                categoryButtons[i].Refresh(categoryButtons[i].buildMenuCategory.filter == filter);
            }
        }
        #endregion


        #region Item

        private void SetItemsVisibility(string filter)
        {
            int achievemnetItemsCount = achievementItems.Count;
            for (int i = 0; i < achievemnetItemsCount; i++)
            {
                // Visibility follows currentFilter, which OnFilterSelected sets before calling
                // this method.
                achievementItems[i].gameObject.SetActive(achievementItems[i].Filter == currentFilter);
            }
        }

        #endregion

        #region BaseView
        public override void UpdateView(object data)
        {
            if (data is object[])
            {
                // Expects index 0 to be an AchievementProgress and index 1 to be the asset name;
                // data of any other type is ignored.
                AchievementProgress progress = (AchievementProgress)((object[])data)[0];
                string assetName = (string)((object[])data)[1];

                SetSpecificAchievementProgress(progress, assetName);
            }
        }
        #endregion
    }
}
