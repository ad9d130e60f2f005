/*
 * Saves the lock state of each land plot as an id and flag pair, and finds a saved plot by id when
 * loading. FillSaveDataObject rebuilds the list from scratch on every call and skips null plots.
 * It leaves the list empty when the manager returns no array.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

namespace Evrivik.RCTM.Save
{
    /// <summary>
    /// The saved state of the land plots. A plot missing from the save counts as locked.
    /// </summary>
    [Serializable]
    public class ParkExpansionManagerSaveData : SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>
    {
        public List<ParkExpansionSaveData> parkExpansions = new List<ParkExpansionSaveData>();

        /// <summary>
        /// The saved plot with this id, or null.
        /// </summary>
        public ParkExpansionSaveData GetParkExpansionSaveDataByID(int parkExpansionID)
        {
            if (parkExpansions == null)
            {
                return null;
            }

            for (int i = 0; i < parkExpansions.Count; i++)
            {
                // The scan returns the first match, so with duplicate ids the earlier entry wins;
                // null entries are passed over.
                if (parkExpansions[i] != null && parkExpansions[i].parkExpansionID == parkExpansionID)
                {
                    return parkExpansions[i];
                }
            }
            return null;
        }

        protected override void FillSaveDataObject(ParkExpansionManager owner)
        {
            // A fresh list drops entries from any earlier fill, so a plot gone from the manager is
            // not saved again.
            parkExpansions = new List<ParkExpansionSaveData>();
            ParkExpansion[] expansions = owner.GetParkExpansions();
            if (expansions == null)
            {
                return;
            }

            for (int i = 0; i < expansions.Length; i++)
            {
                if (expansions[i] == null)
                {
                    continue;
                }

                ParkExpansionSaveData saved = new ParkExpansionSaveData();
                saved.parkExpansionID = expansions[i].ParkExpansionID;
                saved.isLocked = expansions[i].IsLocked();
                parkExpansions.Add(saved);
            }
        }
    }
}
