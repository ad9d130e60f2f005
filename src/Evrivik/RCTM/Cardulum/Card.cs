using System;
using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;

namespace Evrivik.RCTM.Cardulum
{
    /// <summary>
    /// A card the player holds (in the inventory or in a pack being opened): the card's data, its
    /// level and the copies held toward the next level.
    /// </summary>
    public class Card
    {
        /// <summary>
        /// Sent with ParkEditorEvent.CardUpgraded after an upgrade.
        /// </summary>
        public struct CardUpgradedEventCommandStruct
        {
            public Card cardData;
            public int upgradeCost;
        }

        public BaseCardData entityData;

        /// <summary>
        /// Copies held toward the next level.
        /// </summary>
        public int amount;

        private int level = 1;

        /// <summary>
        /// A card just received, at level 1.
        /// </summary>
        public Card(BaseCardData entityData, int amount)
        {
            this.entityData = entityData;
            this.amount = amount;
            this.level = 1;
        }

        /// <summary>
        /// A card loaded from the save; entityData is null when no card has this name any more.
        /// </summary>
        public Card(string identificationName, int amount, int level)
        {
            this.entityData = CardDatabase.GetCardByIdentificationName(identificationName);
            this.amount = amount;
            this.level = Math.Max(1, level);
        }

        public int Level
        {
            get { return level; }
        }

        /// <summary>
        /// A new card is a card of an entity the player can build (a ride, shop, restaurant, prop,
        /// utility or coaster) of which nothing stands in the park yet. It carries the red badge
        /// of the build menu until it is built.
        /// </summary>
        public bool IsNewCard()
        {
            if (entityData == null || entityData is CoasterStationData)
            {
                return false;
            }
            if (!(entityData is BaseParkEntityData) && !(entityData is BaseCoasterData))
            {
                return false;
            }
            if (ParkManager.currentPark == null)
            {
                return true;
            }

            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
            for (int i = 0; i < parkEntities.Count; i++)
            {
                if (parkEntities[i].parkEntityData != null && parkEntities[i].parkEntityData.identificationName == entityData.identificationName)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True for a card of an opened pack that became the inventory's own card, that is a card
        /// the player did not have before the pack.
        /// </summary>
        public bool IsJustReceived()
        {
            return entityData != null && object.ReferenceEquals(CardInventory.Instance.GetOwnedCardById(entityData.identificationName), this);
        }

        /// <summary>
        /// True at the last level of the card's rarity, and for cards without levels.
        /// </summary>
        public bool IsMaxLevel()
        {
            if (entityData == null || !entityData.HasLevel())
            {
                return true;
            }
            return level >= entityData.GetMaxLevel();
        }

        /// <summary>
        /// True when enough copies are held for the next level; the coins are checked by UpgradeCard.
        /// </summary>
        public bool IsUpgradable()
        {
            if (IsMaxLevel())
            {
                return false;
            }

            int amountToMerge = entityData.GetAmountToMerge(level);
            return amountToMerge > 0 && amount >= amountToMerge;
        }

        /// <summary>
        /// Spends the coins and the copies for the next level and raises the level. Returns false,
        /// with nothing changed, when the card cannot be upgraded or the coins are short (the wallet
        /// then offers the shop). On success the XP is given, CardUpgraded is sent and the inventory
        /// is saved.
        /// </summary>
        public bool UpgradeCard()
        {
            if (!IsUpgradable())
            {
                return false;
            }

            CardRarityParameterData parameter = entityData.GetRarityParameter(level);
            int cost = parameter.costToMerge;
            int amountToMerge = parameter.amountToMerge;
            int xpGiven = parameter.xpGiven;

            if (cost > 0 && !Wallet.Instance.ConsumeSoftCurrency(cost))
            {
                return false;
            }

            amount -= amountToMerge;
            level++;

            BaseCoasterData.ComputeAllCoasterStats();

            CardUpgradedEventCommandStruct command = new CardUpgradedEventCommandStruct();
            command.cardData = this;
            command.upgradeCost = cost;
            EventSystem.Dispatch(ParkEditorEvent.CardUpgraded, command);

            CardInventory.Instance.SaveCardInventory();

            entityData.DispatchMissionEvent(MissionActionEnum.Upgrade, 1);

            if (xpGiven > 0)
            {
                Account.Instance.AddXP(xpGiven);
            }

            return true;
        }
    }
}
