/*
 * Turns a CardInventory into the lists written to the save, keeping one index per card across the
 * three lists, plus the inventory's upgraded-cards total.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

namespace Evrivik.RCTM.Cardulum
{
    /// <summary>
    /// The saved CardInventory: one entry per owned card in the parallel lists parkIDs (card
    /// names), amounts and levels.
    /// </summary>
    [Serializable]
    public class CardInventorySaveData : SaveData<CardInventory, CardInventorySaveData>
    {
        public List<string> parkIDs = new List<string>();
        public List<int> amounts = new List<int>();
        public List<int> levels = new List<int>();
        public int upgradedCardsTotalValue;

        protected override void FillSaveDataObject(CardInventory owner)
        {
            // New lists rather than cleared ones, so filling twice never appends to an earlier
            // fill's entries.
            parkIDs = new List<string>();
            amounts = new List<int>();
            levels = new List<int>();

            List<Card> cards = owner.Cards;
            if (cards != null)
            {
                for (int i = 0; i < cards.Count; i++)
                {
                    Card card = cards[i];
                    // A null card, or one whose data no longer exists, is skipped in every list at
                    // once; with three cards and one skipped, each list holds two entries and that
                    // card leaves the next save.
                    if (card == null || card.entityData == null)
                    {
                        continue;
                    }
                    parkIDs.Add(card.entityData.identificationName);
                    amounts.Add(card.amount);
                    levels.Add(card.Level);
                }
            }

            upgradedCardsTotalValue = owner.UpgradedCardsTotalValue;
        }
    }
}
