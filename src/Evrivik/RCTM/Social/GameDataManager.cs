/*
 * Supplies the game's database lists and reads and writes compressed save strings in a folder
 * under Application.persistentDataPath. A database list is taken from a server-provided file in
 * that folder when the server's database version is newer than the built-in one; otherwise it
 * comes from a bundled JSON resource. If neither source yields a list, the game is closed with a
 * localized error. StartGameDataManager must run first, because Load and Save combine paths with
 * savePath, which stays null until then.
 */
using Evrivik.RCTM.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Social
{
	public class GameDataManager
	{
		private const string LOCAL_DATABASE_VERSION = "4.0";
		private const string JSON_FILES_PATH 		= "JSONFiles/";
		private const string SAVE_FOLDER_PATH 		= "GameData";
		/// <summary>
		/// Set once by StartGameDataManager and shared by Load, Save and GetSavePath.
		/// </summary>
		private static string savePath;

		/// <summary>
		/// JsonUtility cannot parse a top-level JSON array, so arrays are read as the array field
		/// of this wrapper.
		/// </summary>
		[Serializable]
		class Wrapper<T>
		{
			public T[] array;
		}

		/// <summary>
		/// Restricts BinaryFormatter to the string type. Any other type name in the stream throws
		/// SerializationException, which surfaces from Load.
		/// </summary>
		private sealed class StringOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(string).FullName)
				{
					return typeof(string);
				}
				throw new SerializationException("Unexpected type in save file: " + typeName);
			}
		}

		// constructor
		public GameDataManager()
		{

		}

		static GameDataManager()
		{
            
        }

        /// <summary>
        /// Only the first call does any work, because later calls see a non-null savePath. If the
        /// folder cannot be created, the game is closed with the not-enough-storage message.
        /// </summary>
        public static void StartGameDataManager()
		{
			if (GameDataManager.savePath == null)
			{
				GameDataManager.savePath = Path.Combine(Application.persistentDataPath, GameDataManager.SAVE_FOLDER_PATH);
				if (!Directory.Exists(GameDataManager.savePath))
				{
					try
					{
						Directory.CreateDirectory(GameDataManager.savePath);
					}
					catch
					{
						ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "GameDataManager:StartGameDataManager");
					}
				}
			}
		}

		/// <summary>
		/// Prefers the online copy and falls back to the bundled one. When both are null it
		/// requests CloseGame but still returns null, so callers must handle null.
		/// </summary>
		public static List<T> GetListFromDatabase<T>(string targetFileName)
        {
			List<T> itemList = GameDataManager.GetListFromJSONDatabaseOnline<T>(targetFileName);
			if
			(
				itemList == null
			)
            {
				itemList = GameDataManager.GetListFromJSONDatabaseLocal<T>(targetFileName);
			}

			if (itemList == null)
			{
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_database_problem"), "GameDataManager:GetListFromDatabase");
			}

			return itemList;
		}

		/// <summary>
		/// Returns the first element of the list, or default(T) when the list is null or empty.
		/// </summary>
		public static T GetInstanceFromDatabase<T>(string targetFileName)
        {
			List<T> itemList = GameDataManager.GetListFromDatabase<T>(targetFileName);
			if
			(
				itemList != null &&
				itemList.Count > 0
			)
			{
				return itemList[0];
			}
			return default(T);
		}

        /// <summary>
        /// Any failure, including a missing resource (file is null) or JSON without an array, is
        /// swallowed and returns null.
        /// </summary>
        private static List<T> GetListFromJSONDatabaseLocal<T>(string targetFileName)
        {
			try
			{
				TextAsset file = Resources.Load<TextAsset>(GameDataManager.JSON_FILES_PATH + targetFileName);
				T[] itemArray = GameDataManager.GetJsonArray<T>(file.text);

				List<T> itemList = new List<T>();
				itemList.AddRange(itemArray);
				return itemList;
			}
			catch
			{ }

			return null;
		}

		private static T[] GetJsonArray<T> (string json)
        {
			// Example: the text [1,2] becomes { "array": [1,2]}, which JsonUtility maps onto
			// Wrapper<T>.array.
			string newJson = "{ \"array\": " + json + "}";
			Wrapper<T> wrapper = new Wrapper<T>();
			JsonUtility.FromJsonOverwrite(newJson, wrapper);
			return wrapper.array;
		}

		public static string GetSavePath()
        {
			return GameDataManager.savePath;
        }

		/// <summary>
		/// A missing file leaves the string empty, and that empty string is still passed through
		/// DecompressSaveFileString.
		/// </summary>
		public static string Load(string filename)
		{
			string targetFilePath = Path.Combine(GameDataManager.savePath, filename);
			string dataString = string.Empty;

			if (File.Exists(targetFilePath))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Binder = new StringOnlyBinder();
				FileStream file = File.Open(targetFilePath, FileMode.Open);
				dataString = binaryFormatter.Deserialize(file).ToString();
				file.Close();
			}
			dataString = SaveFileUtils.DecompressSaveFileString(dataString);

			return dataString;
		}

		/// <summary>
		/// File.Create overwrites any existing file with that name. Any write failure closes the
		/// game with the not-enough-storage message.
		/// </summary>
		public static void Save(string jsonString, string saveFilePath, bool alreadyCompressed)
		{
			string save = !alreadyCompressed ?
				SaveFileUtils.CompressSaveFileString(jsonString)
				: jsonString;
			try
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				FileStream file = File.Create(Path.Combine(GameDataManager.savePath, saveFilePath));
				binaryFormatter.Serialize(file, save);
				file.Close();
			}
			catch
			{
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "GameDataManager:Save");
			}
		}

		/// <summary>
		/// Returns null, so the local copy is used, unless user settings exist, they allow the
		/// server database, and the server version is strictly newer.
		/// </summary>
		private static List<T> GetListFromJSONDatabaseOnline<T>(string targetFileName)
		{
			try
			{
				if 
				(
					Settings.Instance.UserSettingsData != null &&
					Settings.Instance.UserSettingsData.ShouldUseDbFromServer() &&
					!string.IsNullOrEmpty(GameDataManager.LOCAL_DATABASE_VERSION) &&
					!string.IsNullOrEmpty(TitleDataManager.Instance.DatabaseVersion)
				)
				{
					Version localDbVersion = new Version(GameDataManager.LOCAL_DATABASE_VERSION);

					Version onServerVersion = new Version(TitleDataManager.Instance.DatabaseVersion);

					// Example: a server version of 4.1 compares greater than 4.0, so the saved
					// file is used; a server version of 4.0 is equal and falls through to null.
					if (onServerVersion.CompareTo(localDbVersion) > 0)
					{
						string dataString = Load(targetFileName);

						if (dataString != null && dataString != string.Empty)
						{
							T[] itemArray = GetJsonArray<T>(dataString);

							List<T> itemList = new List<T>();
							itemList.AddRange(itemArray);
							return itemList;
						}
					}
				}
			}
			catch
			{ }

			return null;
		}

	}

	
}
