using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.SaveManager
{
    /// <summary>
    /// The player's saves. Each save is a JSON text stored compressed in PlayerPrefs under its save
    /// name ("AccountSaveData.gd"); the names in use are listed under SAVE_NAMES_KEY. Every save
    /// written is also handed to SocialPlatformsManager for the cloud save.
    /// </summary>
    public static class SaveManager
    {
        public const string SAVE_EXTENSION = ".gd";

        private const string SAVE_NAMES_KEY = "SaveManager.SaveNames";
        private const string BACKUP_PREFIX = "SaveManager.Backup.";
        private const char NAME_SEPARATOR = '\n';

        /// <summary>
        /// While false (the park is loading), Save calls write nothing; ForceSave still writes.
        /// </summary>
        public static bool isAllowedToSave = true;

        /// <summary>
        /// Writes a save and passes it on for the cloud save. Unless forced, nothing is written
        /// while saving is not allowed, or when the save is unchanged.
        /// </summary>
        public static void SaveBySaveDataName(string saveDataName, string json, bool force)
        {
            if (!force && !isAllowedToSave)
            {
                return;
            }

            string compressed = SaveFileUtils.CompressSaveFileString(json);
            if (!force && PlayerPrefs.GetString(saveDataName, string.Empty) == compressed)
            {
                return;
            }

            PlayerPrefs.SetString(saveDataName, compressed);
            AddSaveName(saveDataName);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.SaveGame(new StringBuilder(saveDataName), new StringBuilder(compressed), !SocialPlatformsUtil.keyIsPublic(saveDataName));
        }

        /// <summary>
        /// The JSON text of a save, or an empty string when there is none.
        /// </summary>
        public static string LoadBySaveDataName(string saveDataName)
        {
            string stored = PlayerPrefs.GetString(saveDataName, string.Empty);
            if (string.IsNullOrEmpty(stored))
            {
                return string.Empty;
            }
            return SaveFileUtils.DecompressSaveFileString(stored);
        }

        /// <summary>
        /// Removes one save.
        /// </summary>
        public static void DeleteBySaveDataName(string saveDataName)
        {
            PlayerPrefs.DeleteKey(saveDataName);
            List<string> names = GetSaveNames();
            if (names.Remove(saveDataName))
            {
                SetSaveNames(names);
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Every save, by name, with its compressed text as stored.
        /// </summary>
        public static Dictionary<StringBuilder, StringBuilder> GetAllLocalSaves()
        {
            var saves = new Dictionary<StringBuilder, StringBuilder>();
            List<string> names = GetSaveNames();
            for (int i = 0; i < names.Count; i++)
            {
                string stored = PlayerPrefs.GetString(names[i], string.Empty);
                if (stored.Length > 0)
                {
                    saves.Add(new StringBuilder(names[i]), new StringBuilder(stored));
                }
            }
            return saves;
        }

        /// <summary>
        /// Adds the name of every save, followed by key, to the list.
        /// </summary>
        public static void GetAllSaveGameNames(List<string> saveGameNames, string key)
        {
            List<string> names = GetSaveNames();
            for (int i = 0; i < names.Count; i++)
            {
                saveGameNames.Add(names[i] + key);
            }
        }

        /// <summary>
        /// Deletes every save (backups are kept).
        /// </summary>
        public static void ResetAllSaves()
        {
            List<string> names = GetSaveNames();
            for (int i = 0; i < names.Count; i++)
            {
                PlayerPrefs.DeleteKey(names[i]);
            }
            SetSaveNames(new List<string>());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Replaces every save by the given ones (name to text, compressed or not); entries whose
        /// name is not a save name are ignored.
        /// </summary>
        public static void ReplaceAllLocalSaves(Dictionary<string, string> saves)
        {
            ResetAllSaves();

            List<string> names = new List<string>();
            foreach (KeyValuePair<string, string> save in saves)
            {
                if (save.Key == null || !save.Key.EndsWith(SAVE_EXTENSION, StringComparison.Ordinal) || string.IsNullOrEmpty(save.Value))
                {
                    continue;
                }

                string stored = SaveFileUtils.IsStringCompressed(save.Value) ? save.Value : SaveFileUtils.CompressSaveFileString(save.Value);
                PlayerPrefs.SetString(save.Key, stored);
                names.Add(save.Key);
            }
            SetSaveNames(names);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// A checksum of all the saves (names and contents), or an empty string when there is no
        /// save.
        /// </summary>
        public static string CalculateSaveGameChecksum()
        {
            List<string> names = GetSaveNames();
            names.Sort(StringComparer.Ordinal);

            StringBuilder all = new StringBuilder();
            for (int i = 0; i < names.Count; i++)
            {
                string stored = PlayerPrefs.GetString(names[i], string.Empty);
                if (stored.Length == 0)
                {
                    continue;
                }
                all.Append(names[i]).Append('=').Append(stored).Append('\n');
            }

            if (all.Length == 0)
            {
                return string.Empty;
            }

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(all.ToString()));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++)
                {
                    hex.Append(hash[i].ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// Before the saves are uploaded: a save that is missing or unreadable is taken back from
        /// the backup, or dropped when there is none.
        /// </summary>
        public static void CheckLocalSavesBeforeUpload()
        {
            List<string> names = GetSaveNames();
            List<string> kept = new List<string>();
            for (int i = 0; i < names.Count; i++)
            {
                string stored = PlayerPrefs.GetString(names[i], string.Empty);
                if (!IsReadable(stored))
                {
                    string backup = PlayerPrefs.GetString(BACKUP_PREFIX + names[i], string.Empty);
                    if (!IsReadable(backup))
                    {
                        PlayerPrefs.DeleteKey(names[i]);
                        continue;
                    }
                    PlayerPrefs.SetString(names[i], backup);
                }
                kept.Add(names[i]);
            }
            SetSaveNames(kept);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Copies every save to its backup.
        /// </summary>
        public static void BackupGameSave()
        {
            List<string> names = GetSaveNames();
            for (int i = 0; i < names.Count; i++)
            {
                string stored = PlayerPrefs.GetString(names[i], string.Empty);
                if (IsReadable(stored))
                {
                    PlayerPrefs.SetString(BACKUP_PREFIX + names[i], stored);
                }
            }
            PlayerPrefs.Save();
        }

        private static bool IsReadable(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return false;
            }
            string json = SaveFileUtils.DecompressSaveFileString(stored).Trim();
            return json.StartsWith("{", StringComparison.Ordinal) && json.EndsWith("}", StringComparison.Ordinal);
        }

        private static List<string> GetSaveNames()
        {
            string list = PlayerPrefs.GetString(SAVE_NAMES_KEY, string.Empty);
            List<string> names = new List<string>();
            if (list.Length > 0)
            {
                names.AddRange(list.Split(new char[] { NAME_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries));
            }
            return names;
        }

        private static void SetSaveNames(List<string> names)
        {
            PlayerPrefs.SetString(SAVE_NAMES_KEY, string.Join(NAME_SEPARATOR.ToString(), names));
        }

        private static void AddSaveName(string saveDataName)
        {
            List<string> names = GetSaveNames();
            if (!names.Contains(saveDataName))
            {
                names.Add(saveDataName);
                SetSaveNames(names);
            }
        }
    }
}
