/*
 * Uploads the player's park value to PlayFab leaderboard statistics and reads leaderboards back
 * for display. Game events and UpdateAllUserStatistics fill the shared statisticsToUpdate list
 * with a global ParkValue stat and a per-level stat; on level-up the previous level's stat is set
 * to -1. Every network action runs as a coroutine that first waits for ConnectionManager's
 * internet check, and then also needs PlayFab and Facebook to be connected. Leaderboard reads drop
 * negative values, fetch each listed player's basic info one request at a time, and signal
 * completion through SocialEventManager.
 */
using System;
using System.Collections.Generic;
using Copper;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Evrivik.RCTM.Social
    {
    /// <summary>
    /// One display row of a leaderboard, built from a PlayFab entry plus that player's stored basic
    /// info.
    /// </summary>
    public class LeaderboardPlayerInfo
    {
        public LeaderboardPlayerInfo()
        {
            // Defaults act as markers: a row whose user data lacks the basic-info key keeps Name
            // "Unknown" and Level -1.
            this.Name = "Unknown";
            this.Level = -1;
            this.ParkValue = -1;
            this.Rank = -1;
            this.PlayfabID = String.Empty;
        }

        public string Name { get; set; }
        public int Level { get; set; }
        public int ParkValue { get; set; }
        public int Rank { get; set; }
        public string PlayfabID { get; set; }
    }

    /// <summary>
    /// Singleton that reacts to park editor, game state and UI events by pushing statistics, and
    /// serves leaderboard data to views.
    /// </summary>
    public class LeaderboardsManager : IEventObserver
    {
        /// <summary>
        /// Upper bound passed as MaxResultsCount when fetching a full leaderboard.
        /// </summary>
        private const int NumberOfPlayerEntries = 50;
        /// <summary>
        /// Scale between the in-game park value and the stored statistic; see GetFormatedParkValue
        /// for the conversion in both directions.
        /// </summary>
        private const int ParkValueMultiplier = 10000;
        /// <summary>
        /// Players below this level never upload statistics.
        /// </summary>
        public const int UnlockLeaderboardLevel = 5;

        private static LeaderboardsManager instance;

        /// <summary>
        /// Raw PlayFab entries kept after negative stat values are filtered out; GetPlayersUserData
        /// works from a copy of this list.
        /// </summary>
        private List<PlayerLeaderboardEntry> playerEntries = new List<PlayerLeaderboardEntry>();
        private List<LeaderboardPlayerInfo> leaderboardPlayersInfo = new List<LeaderboardPlayerInfo>(); 

        /// <summary>
        /// Reused batch buffer; each producer clears it before adding its updates.
        /// </summary>
        private List<StatisticUpdate> statisticsToUpdate = new List<StatisticUpdate>();

        /// <summary>
        /// User-data key under which each player's basic info is stored; the same key is read for
        /// every leaderboard row.
        /// </summary>
        private static readonly string BasicInfoKey = "PlayerBasicInfoSaveData.gd" + "0";
        public static readonly string ParkValueStatistic = "ParkValue";
        /// <summary>
        /// Format for per-level statistic names, e.g. level 7 gives "Level7ParkValue".
        /// </summary>
        public static readonly string LevelParkValueStatistic = "Level{0}ParkValue";
        
        /// <summary>
        /// Set only by GetCurrentUserStatsAndRank: the local slot receives any per-level statistic,
        /// the global slot the ParkValue statistic.
        /// </summary>
        private LeaderboardPlayerInfo currentPlayerLocalStatistics = null;
        private LeaderboardPlayerInfo currentPlayerGlobalStatistics = null;

        private LeaderboardsManager()
        {
            // Subscribes once, at singleton creation; the finalizer removes the same three event
            // types.
            EventSystem.Register(this, new[]
            {
                typeof(ParkEditorEvent), typeof(GameStateEvent),  typeof(UIEvent)
            });
        }

        public static LeaderboardsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LeaderboardsManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns the live list, which GetPlayersUserData clears and refills on every leaderboard
        /// fetch.
        /// </summary>
        public List<LeaderboardPlayerInfo> GetLeaderboardPlayersInfo()
        {
            return leaderboardPlayersInfo;
        }

        public LeaderboardPlayerInfo CurrentPlayerLocalStatistics
        {
            get { return currentPlayerLocalStatistics; }
        }

        public LeaderboardPlayerInfo CurrentPlayerGlobalStatistics
        {
            get { return currentPlayerGlobalStatistics; }
        }

        ~LeaderboardsManager()
        {
            EventSystem.Unregister(this, new[]
            {
                typeof(ParkEditorEvent), typeof(GameStateEvent),  typeof(UIEvent)
            });
        }

        /// <summary>
        /// Last rounded park value seen; it lets simulation updates upload only when the rounded
        /// value changes.
        /// </summary>
        private int oldParkValue = 0;

        /// <summary>
        /// Resets all cached leaderboard state and seeds oldParkValue from the current simulation,
        /// so the first simulation result with an unchanged value uploads nothing.
        /// </summary>
        public void Initialize()
        {
            playerEntries.Clear();
            leaderboardPlayersInfo.Clear();
            statisticsToUpdate.Clear();

            currentPlayerLocalStatistics = null;
            currentPlayerGlobalStatistics = null;

            oldParkValue = Mathf.RoundToInt(SimulationManager.Instance.ParkValue);
        }
        
        /// <summary>
        /// Each handled event rebuilds statisticsToUpdate and hands it to
        /// UpdateUserLeaderboardStatistics; other event values are ignored.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is ParkEditorEvent)
            {
                switch ((ParkEditorEvent) gameEvent)
                {
                    case ParkEditorEvent.SimulationCalculationFinished:
                        // Skips the upload when the rounded value is unchanged, so repeated
                        // simulation passes do not resend the same statistics.
                        if (oldParkValue != Mathf.RoundToInt(SimulationManager.Instance.ParkValue))
                        {
                            oldParkValue = Mathf.RoundToInt(SimulationManager.Instance.ParkValue);
                        
                            // The same scaled value goes to both the global statistic and the
                            // current level's statistic.
                            int parkValue = GetFormatedParkValue(oldParkValue, true);
                            statisticsToUpdate.Clear();

                            var parkValueStat = new StatisticUpdate()
                            {
                                StatisticName = ParkValueStatistic, 
                                Value = parkValue
                            };
                            statisticsToUpdate.Add(parkValueStat);

                            parkValueStat = new StatisticUpdate()
                            {
                                StatisticName = string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel),
                                Value = parkValue
                            };
                            statisticsToUpdate.Add(parkValueStat);

                            UpdateUserLeaderboardStatistics(statisticsToUpdate);
                        }
                        break;
                }
            }
            else if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent) gameEvent)
                {
                    case GameStateEvent.ParkEntered:
                        // Uses the cached oldParkValue rather than reading the simulation again.
                        int parkValue = GetFormatedParkValue(oldParkValue, true);

                        statisticsToUpdate.Clear();

                        var parkValueStat = new StatisticUpdate()
                        {
                            StatisticName = ParkValueStatistic, 
                            Value = parkValue
                        };
                        statisticsToUpdate.Add(parkValueStat);
            
                        parkValueStat = new StatisticUpdate()
                        {
                            StatisticName = string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel),
                            Value = parkValue
                        };
                        statisticsToUpdate.Add(parkValueStat);
            
                        UpdateUserLeaderboardStatistics(statisticsToUpdate);
                        break;
                }
            }else if (gameEvent is UIEvent)
            {
                switch ((UIEvent) gameEvent)
                {
                    // Level-up: writes -1 to the previous level's statistic, which
                    // DoGetLeaderboard then filters out, and writes the value to the new level's
                    // statistic.
                    case UIEvent.AddLevelEvent:
                        statisticsToUpdate.Clear();
                
                        int parkValue = GetFormatedParkValue(
                            Mathf.RoundToInt(SimulationManager.Instance.ParkValue), true);
                
                        var parkValueStat = new StatisticUpdate()
                        {
                            StatisticName = ParkValueStatistic, 
                            Value = parkValue
                        };
                        statisticsToUpdate.Add(parkValueStat);
                
                        parkValueStat = new StatisticUpdate()
                        {
                            StatisticName = string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel - 1),
                            Value = -1
                        };
                        statisticsToUpdate.Add(parkValueStat);

                        parkValueStat = new StatisticUpdate()
                        {
                            StatisticName = string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel),
                            Value = parkValue
                        };
                        statisticsToUpdate.Add(parkValueStat);
                
                        UpdateUserLeaderboardStatistics(statisticsToUpdate);
                        break;
                }
            }
        }

        /// <summary>
        /// Same batch as a level-up, but with the previous level given explicitly; passing 0 skips
        /// the -1 reset.
        /// </summary>
        public void UpdateAllUserStatistics(int previousLevel)
        {
            statisticsToUpdate.Clear();
            int parkValue = GetFormatedParkValue(
                Mathf.RoundToInt(SimulationManager.Instance.ParkValue), true);

            var statUpdate = new StatisticUpdate()
            {
                StatisticName = ParkValueStatistic, 
                Value = parkValue
            };
            statisticsToUpdate.Add(statUpdate);

            if (previousLevel != 0)
            {
                statUpdate = new StatisticUpdate()
                {
                    StatisticName = string.Format(LevelParkValueStatistic, previousLevel),
                    Value = -1
                };
                statisticsToUpdate.Add(statUpdate);
            }
            
            statUpdate = new StatisticUpdate()
            {
                StatisticName = string.Format(LevelParkValueStatistic, Account.Instance.PlayerLevel),
                Value = parkValue
            };
            statisticsToUpdate.Add(statUpdate);
                
            UpdateUserLeaderboardStatistics(statisticsToUpdate);
        }

        private void UpdateUserLeaderboardStatistics(List<StatisticUpdate> statisticsToUpdate)
        {
            // Below the unlock level the batch is dropped, not queued.
            if (Account.Instance.PlayerLevel < UnlockLeaderboardLevel)
            {
                return;
            }
            
            // Passes the shared list itself, so the coroutine sends whatever the list holds once
            // the connection check ends.
            CoroutineRunner.RunCoroutine(CheckInternetConnectionAndUpdateStatistics(statisticsToUpdate));
        }

        private System.Collections.IEnumerator CheckInternetConnectionAndUpdateStatistics(List<StatisticUpdate> statisticsToUpdate)
        {
            ConnectionManager.StartCheckForInternetConnection(string.Empty);

            // Polls every two seconds until ConnectionManager reports that its check is done.
            while (!ConnectionManager.checkingDone)
            {
                yield return new WaitForSeconds(2f);
            }

            // Without internet the update is dropped silently.
            if (ConnectionManager.hasInternetConnection)
            {
                UpdatePlayerStatistics(statisticsToUpdate);
            }
        }

        private void UpdatePlayerStatistics(List<StatisticUpdate> statisticsToUpdate)
        {
            // Both PlayFab and Facebook must be connected; otherwise nothing is sent.
            if (!SocialPlatformsManager.Instance.IsPlayfabConnected()
                || !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                return;
            }
            
            // The request copies the list as it stands at this moment.
            var request = new UpdatePlayerStatisticsRequest()
            {
                Statistics = new List<StatisticUpdate>(statisticsToUpdate)
            };

            try
            {
                // Success and failure callbacks are empty, so upload results are not reported to
                // callers.
                PlayFabClientAPI.UpdatePlayerStatistics(request,
                    result =>
                    {

                    },
                    error =>
                    {

                    });
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Starts an asynchronous fetch; callers learn the result through
        /// SocialEventManager.DispatchOnLeaderboardRetrieved, after which GetLeaderboardPlayersInfo
        /// holds the rows.
        /// </summary>
        public void GetLeaderboard(string statisticName)
        {
            CoroutineRunner.RunCoroutine(CheckInternetConnectionAndGetLeaderboard(statisticName));
        }

        private System.Collections.IEnumerator CheckInternetConnectionAndGetLeaderboard(string statisticName)
        {
            ConnectionManager.StartCheckForInternetConnection(string.Empty);

            while (!ConnectionManager.checkingDone)
            {
                yield return new WaitForSeconds(2f);
            }

            if (ConnectionManager.hasInternetConnection)
            {
                DoGetLeaderboard(statisticName);
            }
        }

        /// <summary>
        /// Fetches up to NumberOfPlayerEntries entries, keeps those with non-negative values, then
        /// resolves player details in GetPlayersUserData.
        /// </summary>
        private void DoGetLeaderboard(string statisticName)
        {
            if (!SocialPlatformsManager.Instance.IsPlayfabConnected()
                || !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                return;
            }

            // The loading view is shown only after both connection checks pass.
            ViewManager.Instance.AddView(ViewIDS.Loading, null);
            
            var request = new GetLeaderboardRequest
            {
                StatisticName = statisticName,
                MaxResultsCount = NumberOfPlayerEntries
            };

            try
            {
                PlayFabClientAPI.GetLeaderboard(request,
                    result =>
                    {
                        playerEntries.Clear();

                        for (int i = 0; i < result.Leaderboard.Count; i++)
                        {
                            var playerEntry = result.Leaderboard[i];

                            // Negative values mark reset per-level statistics and are left out of
                            // the list.
                            if (playerEntry.StatValue < 0)
                            {
                                continue;
                            }

                            playerEntries.Add(playerEntry);
                        }

                        CoroutineRunner.RunCoroutine(GetPlayersUserData());
                    },
                    error =>
                    {
                        // On failure the list is emptied and the retrieved event still fires, so
                        // listeners receive an empty leaderboard.
                        leaderboardPlayersInfo.Clear();
                        SocialEventManager.DispatchOnLeaderboardRetrieved();
                    });
            }
            catch (Exception e)
            {
                leaderboardPlayersInfo.Clear();
                SocialEventManager.DispatchOnLeaderboardRetrieved();
            }
        }

        /// <summary>
        /// Requests each player's basic info in turn, waiting for one callback before sending the
        /// next, then dispatches the retrieved event once.
        /// </summary>
        private System.Collections.IEnumerator GetPlayersUserData()
        {
            // Set before each request and cleared by the success callback, the error callback or a
            // thrown exception, which ends the per-frame wait loop.
            bool isRequestingPlayerInfo = false;

            leaderboardPlayersInfo.Clear();

            // Iterates over a copy so that later changes to playerEntries do not affect this loop.
            var entries = new List<PlayerLeaderboardEntry>(playerEntries);
            
            for (int i = 0; i < entries.Count; i++)
            {
                var playerEntry = entries[i];
                
                var request = new GetUserDataRequest()
                {
                    PlayFabId = playerEntry.PlayFabId,
                    Keys = new List<string>(){BasicInfoKey},
                };

                try
                {
                    isRequestingPlayerInfo = true;
                    
                     PlayFabClientAPI.GetUserData(request,
                        result =>
                        {
                            LeaderboardPlayerInfo playerInfo = new LeaderboardPlayerInfo();

                            PlayerBasicInfoSaveData basicInfo = new PlayerBasicInfoSaveData();

                            // Without the key the row keeps the LeaderboardPlayerInfo defaults for
                            // name and level.
                            if (result.Data.ContainsKey(BasicInfoKey))
                            {
                                // The first character of the stored value is dropped before
                                // decompression and JSON parsing into basicInfo.
                                string basicInfoString = result.Data[BasicInfoKey].Value.Substring(1);
                                JsonUtility.FromJsonOverwrite(
                                    SaveFileUtils.DecompressSaveFileString(basicInfoString), basicInfo);

                                playerInfo.Level = basicInfo.playerLevel;
                                // An empty stored name shows as "Player".
                                playerInfo.Name = string.IsNullOrEmpty(basicInfo.playerName) ? "Player" : basicInfo.playerName;
                            }

                            // For the local player the exact current park value is shown instead
                            // of the scaled-back statistic.
                            if (playerEntry.PlayFabId == SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId)
                            {
                                playerInfo.ParkValue = Mathf.RoundToInt(SimulationManager.Instance.ParkValue);
                            }
                            else
                            {
                                // Scales the stored value back up, e.g. stat 12 becomes 120000.
                                playerInfo.ParkValue = GetFormatedParkValue(playerEntry.StatValue, false);
                            }

                            // PlayFab positions start at 0, so the top entry gets rank 1.
                            playerInfo.Rank = playerEntry.Position + 1;
                            playerInfo.PlayfabID = playerEntry.PlayFabId;
                            leaderboardPlayersInfo.Add(playerInfo);
                            
                            isRequestingPlayerInfo = false;
                        },
                        error =>
                        {
                            isRequestingPlayerInfo = false;
                        });
                }
                catch (Exception e)
                {
                    isRequestingPlayerInfo = false;
                }

                // Yields one frame at a time until the callback clears the flag.
                while(isRequestingPlayerInfo)
                {
                    yield return null;
                }
            }

            // Fires after the loop even if some requests failed; failed players have no row.
            SocialEventManager.DispatchOnLeaderboardRetrieved();

        }

        /// <summary>
        /// Asynchronous; the result lands in CurrentPlayerGlobalStatistics or
        /// CurrentPlayerLocalStatistics, followed by
        /// DispatchOnLeaderboardCurrentPlayerDataRetrieved.
        /// </summary>
        public void GetUserRank(string statisticName)
        {
            CoroutineRunner.RunCoroutine(CheckInternetConnectionAndGetUserRank(statisticName));
        }

        private System.Collections.IEnumerator CheckInternetConnectionAndGetUserRank(string statisticName)
        {
            ConnectionManager.StartCheckForInternetConnection(string.Empty);

            while (!ConnectionManager.checkingDone)
            {
                yield return new WaitForSeconds(2f);
            }

            if (ConnectionManager.hasInternetConnection)
            {
                GetCurrentUserStatsAndRank(statisticName);
            }
        }

        private void GetCurrentUserStatsAndRank(string statisticName)
        {
            if (!SocialPlatformsManager.Instance.IsPlayfabConnected()
                || !SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                return;
            }
            
            // Asks for one entry around the player, and the loop below looks for the player's own
            // id in the result.
            var request = new GetLeaderboardAroundPlayerRequest
            {
                StatisticName = statisticName,
                MaxResultsCount = 1
            };

            try
            {
                PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
                    result =>
                    {
                        // Clears the same playerEntries list used for full leaderboards.
                        playerEntries.Clear();
                        
                        for (int i = 0; i < result.Leaderboard.Count; i++)
                        {
                            var playerEntry = result.Leaderboard[i];

                            if (playerEntry.PlayFabId == SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId)
                            {
                                // Name, level and park value come from local state; only the rank
                                // comes from PlayFab.
                                var playerInfo = new LeaderboardPlayerInfo()
                                {
                                    Name = SocialPlatformsManager.Instance.GetPlayerName(),
                                    Level = Account.Instance.PlayerLevel,
                                    ParkValue = Mathf.RoundToInt(SimulationManager.Instance.ParkValue),
                                    Rank = playerEntry.Position + 1
                                };
                                
                                // Only the exact ParkValue name goes to the global slot; any other
                                // statistic name is treated as the per-level leaderboard.
                                if (statisticName == ParkValueStatistic)
                                {
                                    currentPlayerGlobalStatistics = playerInfo;
                                }
                                else
                                {
                                    currentPlayerLocalStatistics = playerInfo;
                                }

                                // Dispatches only when the player's own entry is found; if it is
                                // missing, or the call fails, nothing is dispatched.
                                SocialEventManager.DispatchOnLeaderboardCurrentPlayerDataRetrieved(statisticName);
                                return;
                            }
                        }
                    },
                    error =>
                    {

                    });
            }
            catch (Exception e)
            {
            }
        }
        
        /// <summary>
        /// Uploading divides by ParkValueMultiplier with integer division, so 123456 becomes 12
        /// (the remainder is dropped before rounding); reading multiplies, so 12 becomes 120000.
        /// </summary>
        private int GetFormatedParkValue(int parkValue, bool isUploading)
        {
            return isUploading ? Mathf.RoundToInt((parkValue / ParkValueMultiplier)) 
                : Mathf.RoundToInt((parkValue * ParkValueMultiplier));
        }
    }
}
