using System;
using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// A whole coaster card. Its parts (base set, chain and brakes, station, train) are listed in the
/// CoasterRecipe table; the coaster's ratings, load, storage, durability and maximum length come
/// from those parts at the levels the player owns, and are computed by ComputeAllCoasterStats.
/// </summary>
[Serializable]
public class BaseCoasterData : BaseCardData
{
    public int placingCost;

    /// <summary>
    /// How many of this coaster may be placed, per card level. An empty array means no limit.
    /// </summary>
    public int[] placingLimitation = new int[0];

    public CoasterTypeEnum coasterType;

    /// <summary>
    /// Track length allowed before the base set's length bonus is added.
    /// </summary>
    public int maxLength;

    /// <summary>
    /// The part cards of this coaster, filled by InitializeCoasterRecipe.
    /// </summary>
    [NonSerialized]
    public List<BaseCardData> baseRecipe;

    [NonSerialized]
    private int excitement;
    [NonSerialized]
    private int intensity;
    [NonSerialized]
    private int nausea;
    [NonSerialized]
    private int lengthBonus;
    [NonSerialized]
    private int maxCapacity;
    [NonSerialized]
    private int storage;
    [NonSerialized]
    private int durability;

    public int Excitement { get { return excitement; } }
    public int Intensity { get { return intensity; } }
    public int Nausea { get { return nausea; } }
    public int LengthBonus { get { return lengthBonus; } }
    public int MaxLength { get { return maxLength + lengthBonus; } }
    public int MaxCapacity { get { return maxCapacity; } }
    public int Storage { get { return storage; } }

    /// <summary>
    /// Minutes the coaster runs before it breaks; 0 when no part gives a durability (the coaster
    /// never breaks).
    /// </summary>
    public int Durability { get { return durability; } }

    /// <summary>
    /// Recomputes the stats of every coaster card from the levels of their owned parts. Runs once
    /// the card inventory is loaded, and again after an upgrade.
    /// </summary>
    public static void ComputeAllCoasterStats()
    {
        List<BaseCoasterData> coasters = CardDatabase.CoasterDatabase;
        if (coasters == null)
        {
            return;
        }

        for (int i = 0; i < coasters.Count; i++)
        {
            coasters[i].ComputeStats();
        }
    }

    public CoasterTypeEnum GetCoasterType()
    {
        return coasterType;
    }

    /// <summary>
    /// Builds baseRecipe from the CoasterRecipe rows of this coaster, in table order. Names that
    /// match no card are skipped.
    /// </summary>
    public void InitializeCoasterRecipe()
    {
        baseRecipe = new List<BaseCardData>();
        List<CoasterRecipe> recipes = CardDatabase.coasterRecipeDatabase;
        if (recipes == null)
        {
            return;
        }

        for (int i = 0; i < recipes.Count; i++)
        {
            if (recipes[i].coaster != identificationName)
            {
                continue;
            }

            BaseCardData part = CardDatabase.GetCardByIdentificationName(recipes[i].card);
            if (part != null)
            {
                baseRecipe.Add(part);
            }
        }
    }

    /// <summary>
    /// How many of the recipe's parts the player owns.
    /// </summary>
    public int GetOwnedSubCards()
    {
        if (baseRecipe == null)
        {
            InitializeCoasterRecipe();
        }

        int owned = 0;
        for (int i = 0; i < baseRecipe.Count; i++)
        {
            if (baseRecipe[i].GetCard() != null)
            {
                owned++;
            }
        }
        return owned;
    }

    /// <summary>
    /// True while the player is missing one of the recipe's parts; such a coaster cannot be built.
    /// </summary>
    public bool IsCoasterIncompleted()
    {
        if (baseRecipe == null)
        {
            InitializeCoasterRecipe();
        }
        return GetOwnedSubCards() < baseRecipe.Count;
    }

    /// <summary>
    /// The recipe's station, or null when it has none.
    /// </summary>
    public CoasterStationData GetCoasterStationData()
    {
        return GetRecipePart<CoasterStationData>();
    }

    /// <summary>
    /// The recipe's train, or null when it has none.
    /// </summary>
    public CoasterTrainData GetCoasterTrainData()
    {
        return GetRecipePart<CoasterTrainData>();
    }

    private T GetRecipePart<T>() where T : BaseCardData
    {
        if (baseRecipe == null)
        {
            InitializeCoasterRecipe();
        }

        for (int i = 0; i < baseRecipe.Count; i++)
        {
            if (baseRecipe[i] is T)
            {
                return (T)baseRecipe[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Ratings and length bonus add up over the base sets; durability comes from the chain and
    /// brakes; the load from the train (the station's when there is no train); storage from the
    /// station. Each part counts at the level the player owns (1 when not owned).
    /// </summary>
    private void ComputeStats()
    {
        InitializeCoasterRecipe();

        excitement = 0;
        intensity = 0;
        nausea = 0;
        lengthBonus = 0;
        maxCapacity = 0;
        storage = 0;
        durability = 0;

        int trainCapacity = -1;
        int stationCapacity = 0;
        int value;

        for (int i = 0; i < baseRecipe.Count; i++)
        {
            BaseCardData part = baseRecipe[i];
            int level = part.GetLevel();

            if (part is CoasterBaseSetData)
            {
                CoasterBaseSetData baseSet = (CoasterBaseSetData)part;
                if (baseSet.Excitement(level, out value))
                {
                    excitement += value;
                }
                if (baseSet.Intensity(level, out value))
                {
                    intensity += value;
                }
                if (baseSet.Nausea(level, out value))
                {
                    nausea += value;
                }
                if (baseSet.LengthBonus(level, out value))
                {
                    lengthBonus += value;
                }
            }
            else if (part is CoasterChainAndBreakData)
            {
                if (((CoasterChainAndBreakData)part).Durability(level, out value) && value > 0)
                {
                    durability = durability > 0 ? Math.Min(durability, value) : value;
                }
            }
            else if (part is CoasterTrainData)
            {
                if (((CoasterTrainData)part).MaxCapacity(level, out value))
                {
                    trainCapacity = Math.Max(0, trainCapacity) + value;
                }
            }
            else if (part is CoasterStationData)
            {
                CoasterStationData station = (CoasterStationData)part;
                if (station.MaxCapacity(level, out value))
                {
                    stationCapacity += value;
                }
                if (station.Storage(level, out value))
                {
                    storage += value;
                }
            }
        }

        maxCapacity = trainCapacity >= 0 ? trainCapacity : stationCapacity;
    }
}
