using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Data
{
    /// <summary>
    /// The title data the server holds for the game: the oldest game version still allowed to play
    /// and the version of the server's data tables.
    /// </summary>
    public class TitleDataManager
    {
        private const string MIN_VERSION_KEY = "MinVersion";
        private const string DATABASE_VERSION_KEY = "DatabaseVersion";

        private static TitleDataManager instance;

        public static TitleDataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TitleDataManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// The version of the server's data tables; empty until the title data is loaded or when the
        /// server has none.
        /// </summary>
        public string DatabaseVersion { get; private set; }

        private string minVersion = string.Empty;

        private TitleDataManager()
        {
            DatabaseVersion = string.Empty;
        }

        /// <summary>
        /// Loads the title data, then calls onLoaded. A game older than the minimum version, or a
        /// failed request, closes the game with an error instead.
        /// </summary>
        public void LoadMinVersion(Action onLoaded)
        {
            GetTitleDataRequest request = new GetTitleDataRequest
            {
                Keys = new List<string> { MIN_VERSION_KEY, DATABASE_VERSION_KEY }
            };

            PlayFabClientAPI.GetTitleData(request, (result) =>
            {
                string value;
                if (result.Data != null && result.Data.TryGetValue(DATABASE_VERSION_KEY, out value))
                {
                    DatabaseVersion = value ?? string.Empty;
                }
                if (result.Data != null && result.Data.TryGetValue(MIN_VERSION_KEY, out value))
                {
                    minVersion = value ?? string.Empty;
                }

                if (IsGameVersionTooOld())
                {
                    ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_min_version"), "TitleDataManager:LoadMinVersion");
                    return;
                }

                if (onLoaded != null)
                {
                    onLoaded();
                }
            }, (error) =>
            {
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:LoadMinVersion");
            });
        }

        private bool IsGameVersionTooOld()
        {
            Version minimum;
            Version current;
            if (string.IsNullOrEmpty(minVersion) || !Version.TryParse(minVersion, out minimum) || !Version.TryParse(Application.version, out current))
            {
                return false;
            }
            return current.CompareTo(minimum) < 0;
        }
    }
}
