using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Social
{
    /// <summary>
    /// Helpers for the cloud save. A save goes up as numbered packets ("name0", "name1"...), the
    /// first one prefixed with the packet count (SaveFileUtils.AddPackagesToDictionary).
    /// </summary>
    public static class SocialPlatformsUtil
    {
        /// <summary>
        /// Saves other players may read (friends and leaderboards); every other save is private.
        /// </summary>
        private static readonly List<string> publicKeys = new List<string> { PlayerBasicInfo.PlayerBasicInfoSaveKey };

        /// <summary>
        /// True for a public save name, with or without its packet number.
        /// </summary>
        public static bool keyIsPublic(string key)
        {
            if (key == null)
            {
                return false;
            }

            for (int i = 0; i < publicKeys.Count; i++)
            {
                if (key == publicKeys[i] || (key.StartsWith(publicKeys[i], System.StringComparison.Ordinal) && IsNumber(key.Substring(publicKeys[i].Length))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The save becomes private.
        /// </summary>
        public static void RemovePublicKey(string key)
        {
            publicKeys.Remove(key);
        }

        /// <summary>
        /// The list cut into consecutive lists of at most size items.
        /// </summary>
        public static List<List<string>> splitList(List<string> list, int size)
        {
            List<List<string>> lists = new List<List<string>>();
            if (list == null || size <= 0)
            {
                return lists;
            }

            for (int i = 0; i < list.Count; i += size)
            {
                lists.Add(list.GetRange(i, System.Math.Min(size, list.Count - i)));
            }
            return lists;
        }

        /// <summary>
        /// Joins the downloaded packets back into saves: save name to its compressed text. Records
        /// that are not save packets are left out, and so is a save with a packet missing.
        /// </summary>
        public static IDictionary<string, string> MergeDownloadedPackets(Dictionary<string, UserDataRecord> data)
        {
            Dictionary<string, string> saves = new Dictionary<string, string>();
            if (data == null)
            {
                return saves;
            }

            foreach (KeyValuePair<string, UserDataRecord> record in data)
            {
                string key = record.Key;
                if (key == null || !key.EndsWith("0", System.StringComparison.Ordinal))
                {
                    continue;
                }

                string saveName = key.Substring(0, key.Length - 1);
                if (!saveName.EndsWith(Evrivik.RCTM.SaveManager.SaveManager.SAVE_EXTENSION, System.StringComparison.Ordinal))
                {
                    continue;
                }

                string first = record.Value != null ? record.Value.Value : null;
                if (string.IsNullOrEmpty(first) || !char.IsDigit(first[0]))
                {
                    continue;
                }

                int packetCount = first[0] - '0';
                System.Text.StringBuilder merged = new System.Text.StringBuilder(first.Substring(1));
                bool complete = true;
                for (int i = 1; i < packetCount; i++)
                {
                    UserDataRecord packet;
                    if (!data.TryGetValue(saveName + i, out packet) || packet == null || packet.Value == null)
                    {
                        complete = false;
                        break;
                    }
                    merged.Append(packet.Value);
                }

                if (complete)
                {
                    saves[saveName] = merged.ToString();
                }
            }
            return saves;
        }

        public static void displayPlayfabErrorMessage(PlayFabError error)
        {
            if (error != null)
            {
                Debug.LogWarning("PlayFab error " + error.Error + ": " + error.ErrorMessage);
            }
        }

        private static bool IsNumber(string text)
        {
            if (text.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
