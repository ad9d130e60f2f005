using System;
using UnityEngine;

namespace Evrivik.RCTM.SaveManager
{
    /// <summary>
    /// The save of one owner (Account, Wallet, CardInventory...). TData holds the saved fields, is
    /// written as JSON under the name "TData.gd" and fills itself from its owner in
    /// FillSaveDataObject.
    /// </summary>
    [Serializable]
    public abstract class SaveData<TOwner, TData> where TData : SaveData<TOwner, TData>, new()
    {
        public static string SaveDataName
        {
            get { return typeof(TData).Name + SaveManager.SAVE_EXTENSION; }
        }

        /// <summary>
        /// A save filled from the owner's current state.
        /// </summary>
        public static TData CreateSaveDataObject(TOwner owner)
        {
            TData data = new TData();
            data.FillSaveDataObject(owner);
            return data;
        }

        /// <summary>
        /// The stored save, or null when there is none or it cannot be read.
        /// </summary>
        public static TData LoadSaveData()
        {
            string json = SaveManager.LoadBySaveDataName(SaveDataName);
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            TData data = new TData();
            try
            {
                JsonUtility.FromJsonOverwrite(json, data);
            }
            catch (Exception e)
            {
                Debug.LogError("Unreadable save " + SaveDataName + ": " + e.Message);
                return null;
            }
            return data;
        }

        protected abstract void FillSaveDataObject(TOwner owner);

        /// <summary>
        /// Writes the save if saving is allowed and it changed.
        /// </summary>
        public void Save()
        {
            SaveManager.SaveBySaveDataName(SaveDataName, JsonUtility.ToJson(this), false);
        }

        /// <summary>
        /// Writes the save in any case.
        /// </summary>
        public void ForceSave()
        {
            SaveManager.SaveBySaveDataName(SaveDataName, JsonUtility.ToJson(this), true);
        }
    }
}
