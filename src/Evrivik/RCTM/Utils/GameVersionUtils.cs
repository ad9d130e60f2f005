using System;
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
    /// <summary>
    /// Which version of the game the saved game was written by. The version is kept in the
    /// player's preferences and travels with cloud saves.
    /// </summary>
    public static class GameVersionUtils
    {
        private const string SAVED_GAME_VERSION_KEY = "SavedGameVersion";

        /// <summary>
        /// The version to store with a save: this game's.
        /// </summary>
        public static string GetGameVersionValueToSave()
        {
            return Application.version;
        }

        /// <summary>
        /// The saved game is now this version's.
        /// </summary>
        public static void SetCurrentSaveGameValues()
        {
            SetCurrentSaveGameValues(GetGameVersionValueToSave());
        }

        /// <summary>
        /// The saved game is the given version's (a save downloaded from the server).
        /// </summary>
        public static void SetCurrentSaveGameValues(string version)
        {
            PlayerPrefs.SetString(SAVED_GAME_VERSION_KEY, version);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// True when the saved game was written by an older version of the game than this one.
        /// </summary>
        public static bool IsSavedGameFromOlderVersion()
        {
            string saved = PlayerPrefs.GetString(SAVED_GAME_VERSION_KEY, string.Empty);
            if (string.IsNullOrEmpty(saved))
            {
                return false;
            }
            Version savedVersion;
            Version currentVersion;
            if (Version.TryParse(saved, out savedVersion) && Version.TryParse(Application.version, out currentVersion))
            {
                return savedVersion < currentVersion;
            }
            return saved != Application.version;
        }
    }
}
