/*
 * Keeps the game's one UserSettingsData, parsed from PlayerPrefs JSON the first time Instance is
 * read and written back as a whole by SaveSettings.
 */
using UnityEngine;

namespace Evrivik.RCTM.Data
{
    /// <summary>
    /// Holds the UserSettingsData, read from PlayerPrefs on first use and written back by
    /// SaveSettings.
    /// </summary>
    public class Settings
    {
        private const string USER_SETTINGS_KEY = "UserSettingsData";

        private static Settings instance;

        private UserSettingsData userSettingsData;

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }
                return instance;
            }
        }

        private Settings()
        {
            userSettingsData = new UserSettingsData();
            // A missing key gives the empty default, so a first run keeps the defaults of the new
            // object.
            string json = PlayerPrefs.GetString(USER_SETTINGS_KEY, string.Empty);
            if (json.Length > 0)
            {
                try
                {
                    // Only fields present in the JSON are overwritten, so fields added to
                    // UserSettingsData since the last save keep their defaults.
                    JsonUtility.FromJsonOverwrite(json, userSettingsData);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Unreadable user settings: " + e.Message);
                    userSettingsData = new UserSettingsData();
                }
            }
        }

        public UserSettingsData UserSettingsData
        {
            get { return userSettingsData; }
        }

        /// <summary>
        /// Makes the given settings current and stores them.
        /// </summary>
        public void SaveSettings(UserSettingsData settings)
        {
            // Passing null keeps the current object but still writes it, which stores changes made
            // directly on the object UserSettingsData returns.
            if (settings != null)
            {
                userSettingsData = settings;
            }
            PlayerPrefs.SetString(USER_SETTINGS_KEY, JsonUtility.ToJson(userSettingsData));
            // Flushes to disk now rather than at quit.
            PlayerPrefs.Save();
        }
    }
}
