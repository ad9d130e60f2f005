using System;
using UnityEngine;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// One row of a card table, read through GameDataManager. Every card type derives from it; the
/// card the player owns for this row is found in the CardInventory by identificationName.
/// </summary>
[Serializable]
public class BaseCardData
{
    public string identificationName = string.Empty;
    public string locNameId = string.Empty;
    public string locDescId = string.Empty;

    /// <summary>
    /// The build menu sub-filter key (BuildMenuFilter.subFilter).
    /// </summary>
    public string filter = string.Empty;

    /// <summary>
    /// Empty for cards that are not tied to a season.
    /// </summary>
    public string seasonal = string.Empty;

    /// <summary>
    /// Empty for cards that packs can give; otherwise the achievement that unlocks the card.
    /// </summary>
    public string achievementUnlock = string.Empty;

    public CardTypeEnum cardType;
    public CardRarityEnum cardRarity;
    public int levelUnlock;
    public int weight;

    /// <summary>
    /// Rows with isIn false are dropped when the table is loaded.
    /// </summary>
    public bool isIn;

    /// <summary>
    /// The owned card for this row, or null when the player has none.
    /// </summary>
    public Card GetCard()
    {
        return CardInventory.Instance.GetOwnedCardById(identificationName);
    }

    public Sprite GetImage(string folder)
    {
        return Resources.Load<Sprite>(folder + identificationName);
    }

    /// <summary>
    /// Cards with levels can be upgraded. Colours, whole coasters and achievement rewards have no
    /// levels, and neither has a rarity with a single level.
    /// </summary>
    public bool HasLevel()
    {
        if (cardType == CardTypeEnum.Color || cardType == CardTypeEnum.BYO || cardType == CardTypeEnum.Blueprint)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(achievementUnlock))
        {
            return false;
        }

        return GetMaxLevel() > 1;
    }

    /// <summary>
    /// The level of the owned card, or 1 when the card is not owned.
    /// </summary>
    public int GetLevel()
    {
        Card card = GetCard();
        if (card != null)
        {
            return card.Level;
        }
        return 1;
    }

    /// <summary>
    /// The number of levels of this card's rarity (CardPerRarity.levelAmount), at least 1.
    /// </summary>
    public int GetMaxLevel()
    {
        if (CardDatabase.cardPerRarityDatabase != null)
        {
            for (int i = 0; i < CardDatabase.cardPerRarityDatabase.Count; i++)
            {
                CardPerRarityData perRarity = CardDatabase.cardPerRarityDatabase[i];
                if (perRarity.rarity == cardRarity)
                {
                    return Math.Max(1, perRarity.levelAmount);
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// The row of this card's rarity table for a level. A level outside the table reads the
    /// nearest row; an empty or missing table gives a row of zeros, never null.
    /// </summary>
    public CardRarityParameterData GetRarityParameter(int level)
    {
        var table = GetRarityParameterTable();
        if (table == null || table.Count == 0)
        {
            return new CardRarityParameterData();
        }

        CardRarityParameterData nearest = null;
        for (int i = 0; i < table.Count; i++)
        {
            CardRarityParameterData row = table[i];
            if (row.level == level)
            {
                return row;
            }
            if (nearest == null || Math.Abs(row.level - level) < Math.Abs(nearest.level - level))
            {
                nearest = row;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Copies needed to go from the owned level to the next one; 0 at the top level.
    /// </summary>
    public int GetAmountToMerge()
    {
        return GetAmountToMerge(GetLevel());
    }

    public int GetAmountToMerge(int level)
    {
        return GetRarityParameter(level).amountToMerge;
    }

    /// <summary>
    /// Coins the upgrade from the owned level costs.
    /// </summary>
    public int GetCostToMerge()
    {
        return GetRarityParameter(GetLevel()).costToMerge;
    }

    /// <summary>
    /// XP the upgrade from the owned level gives.
    /// </summary>
    public int GetXpGiven()
    {
        return GetRarityParameter(GetLevel()).xpGiven;
    }

    /// <summary>
    /// Reports a player action on this card to the missions.
    /// </summary>
    public void DispatchMissionEvent(MissionActionEnum missionAction, int amount = 1)
    {
        string mainFilter = string.Empty;
        if (filter != null && CardDatabase.buildMenuFilterBySubFilter != null && CardDatabase.buildMenuFilterBySubFilter.ContainsKey(filter))
        {
            mainFilter = CardDatabase.buildMenuFilterBySubFilter[filter].filter;
        }

        CoasterTypeEnum coasterType = CoasterTypeEnum.None;
        if (this is BaseCoasterData)
        {
            coasterType = ((BaseCoasterData)this).coasterType;
        }
        else if (this is CoasterSpecialInsertData)
        {
            coasterType = ((CoasterSpecialInsertData)this).coasterType;
        }

        EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, new MissionActionGoal(missionAction, MissionGoalEnum.Specific, amount, identificationName, cardType, mainFilter, filter ?? string.Empty, cardRarity, FoodTypeEnum.None, UtilityTypeEnum.None, coasterType));
    }

    /// <summary>
    /// The per-level lookup every card stat uses: level is 1-based and clamped to the array, as in
    /// CoasterBaseSetData. A null or empty array gives false and failValue.
    /// </summary>
    protected static bool LevelValue(int[] values, int level, int failValue, out int result)
    {
        if (values == null || values.Length == 0)
        {
            result = failValue;
            return false;
        }

        int finalIndex = Math.Max(0, Math.Min(level - 1, values.Length - 1));
        result = values[finalIndex];
        return true;
    }

    private System.Collections.Generic.List<CardRarityParameterData> GetRarityParameterTable()
    {
        switch (cardRarity)
        {
            case CardRarityEnum.Common:
                return CardDatabase.cardCommonParameterDatabase;
            case CardRarityEnum.Rare:
                return CardDatabase.cardRareParameterDatabase;
            case CardRarityEnum.Epic:
                return CardDatabase.cardEpicParameterDatabase;
            case CardRarityEnum.Legendary:
                return CardDatabase.cardLegendaryParameterDatabase;
            default:
                return null;
        }
    }
}
