using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrivik.RCTM.Cardulum
{
	[System.Serializable]
	public class CardPack
	{
		[System.NonSerialized]
		public CardPack cardPackData;

		[System.NonSerialized]
		public static List<CardPack> cardPackDatabase;

		[System.NonSerialized]
		public static Dictionary<string, CardPack> cardPackDictionary;

		[System.NonSerialized]
		public List<Card> cards;

		public string locId = string.Empty;

		public string identificationName;

		public PackTypeEnum packType;
		public string packIcon = string.Empty;

		public float price;
		public CurrencyTypeEnum currencyType;

		public int craftTime;

		public string ceremonyPack = string.Empty;

		public string seasonal = string.Empty;

		public int forcedCommon;
		public int forcedCommonMultiplier;
		public int forcedRare;
		public int forcedRareMultiplier;
		public int forcedEpic;
		public int forcedEpicMultiplier;
		public int forcedLegendary;
		public int forcedLegendaryMultiplier;

		public int forcedBaseSet;
		public int forcedBaseSetMultiplier;
		public int forcedBlueprint;
		public int forcedBlueprintMultiplier;
		public int forcedColor;
		public int forcedColorMultiplier;
		public int forcedFlatRide;
		public int forcedFlatRideMultiplier;
		public int forcedProp;
		public int forcedPropMultiplier;
		public int forcedResto;
		public int forcedRestoMultiplier;
		public int forcedShop;
		public int forcedShopMultiplier;
		public int forcedSpecialnsert;
		public int forcedSpecialnsertMultiplier;
		public int forcedStation;
		public int forcedStationMultiplier;
		public int forcedTrain;
		public int forcedTrainMultiplier;
		public int forcedUtilities;
		public int forcedUtilitiesMultiplier;

		public int fillerWeightCommon;
		public int fillerWeightRare;
		public int fillerWeightEpic;
		public int fillerWeightLegendary;

		public int maxFillerAmount;

		public int total;

		public bool pLevelScale;

		public string[] forcedCardId;
		public int forcedCardMultiplier;

		public bool excludeBaseSet;
		public bool excludeBlueprint;
		public bool excludeColor;
		public bool excludeFlatRide;
		public bool excludeProp;
		public bool excludeResto;
		public bool excludeShop;
		public bool excludeSpecialnsert;
		public bool excludeStation;
		public bool excludeTrain;
		public bool excludeUtilities;

		public CardPack()
		{
			this.cards = new List<Card>();
		}

		public CardPack(CardPack pack)
		{
			this.cardPackData = pack.cardPackData;

			this.cards = new List<Card>();
			this.cards.AddRange(pack.cards);
		}

		public void Generate(CardPack cardPackData)
		{
			this.cardPackData = cardPackData;

			this.identificationName = cardPackData.identificationName;

			// cardAmountMultiplier scales every count in this pack by player level. The forced blocks, the
			// filler and the final total all use the same value, so they stay in proportion.
			float cardAmountMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPackData);
			int cardTotal = 0;
			int currentCard = 0;
			int currentAmount = 0;

			List<BaseCardData> tempCards = new List<BaseCardData>();

			if (cardPackData.forcedCommon > 0)
			{
				currentAmount = cardPackData.forcedCommonMultiplier;
				// Worked example: forcedCommon 2, multiplier 3 and cardAmountMultiplier 1.5 give RoundToInt(2 *
				// 1.5 * 3) = 9. The loop below adds card0 x3 and card1 x3, wraps, then adds card0,
				// card1 and card0 at x1 each, for 9 in total.
				cardTotal = Mathf.RoundToInt(cardPackData.forcedCommon * cardAmountMultiplier * currentAmount);
				// tempCards is shared by every block, so it must be cleared before each draw or
				// earlier picks would be reused.
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedCommon; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Common, cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					// The step size changes from the multiplier to 1 once the list wraps. The
					// first pass gives each distinct pick the full multiplier, and any remainder
					// is handed out one card at a time.
					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							// After the first full pass, currentAmount becomes 1. The loop's i +=
							// currentAmount then counts single cards.
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedRare > 0)
			{
				currentAmount = cardPackData.forcedRareMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedRare * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedRare; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Rare, cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedEpic > 0)
			{
				currentAmount = cardPackData.forcedEpicMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedEpic * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedEpic; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Epic, cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedLegendary > 0)
			{
				currentAmount = cardPackData.forcedLegendaryMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedLegendary * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedLegendary; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Legendary, cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedFlatRide > 0)
			{
				currentAmount = cardPackData.forcedFlatRideMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedFlatRide * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedFlatRide; i < count; i++)
				{
					// Category draws take their pool from a typed database cast to BaseCardData.
					// Rarity draws instead come straight from CardDatabase by rarity.
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<RideData>(CardDatabase.RideDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedProp > 0)
			{
				currentAmount = cardPackData.forcedPropMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedProp * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedProp; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<PropData>(CardDatabase.PropDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedResto > 0)
			{
				currentAmount = cardPackData.forcedRestoMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedResto * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedResto; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<RestoData>(CardDatabase.RestoDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedShop > 0)
			{
				currentAmount = cardPackData.forcedShopMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedShop * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedShop; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<ShopData>(CardDatabase.ShopDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedUtilities > 0)
			{
				currentAmount = cardPackData.forcedUtilitiesMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedUtilities * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedUtilities; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<BaseParkEntityData>(CardDatabase.UtilityDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			// cardCache collects the cards named by coaster recipes. It is the pool for base-set
			// draws, and it also excludes those cards from the station and train pools below.
			List<BaseCardData> cardCache = new List<BaseCardData>();

			// Track all our coaster component cards for exclusion ...
			for (int i = 0, count = CardDatabase.coasterRecipeDatabase.Count; i < count; i++)
			{
				// A recipe whose card name is not found adds whatever GetCardByIdentificationName
				// returns for it to the pool.
				cardCache.Add(CardDatabase.GetCardByIdentificationName(CardDatabase.coasterRecipeDatabase[i].card));
			}

			List<BaseCardData> nonRecipeStations = new List<BaseCardData>();

			// Track all our coaster stations that are NOT artifacts ...
			for (int i = 0, count = CardDatabase.CoasterStationDatabase.Count; i < count; i++)
			{
				BaseCardData entity = CardDatabase.CoasterStationDatabase[i];
				// Contains compares references. A station is excluded only if it is the same
				// object the recipe lookup returned.
				if (!cardCache.Contains(entity))
				{
					nonRecipeStations.Add(entity);
				}
			}

			List<BaseCardData> nonRecipeTrains = new List<BaseCardData>();

			// Track all our coaster trains that are NOT atifacts ...
			for (int i = 0, count = CardDatabase.CoasterTrainDatabase.Count; i < count; i++)
			{
				BaseCardData entity = CardDatabase.CoasterTrainDatabase[i];
				if (!cardCache.Contains(entity))
				{
					nonRecipeTrains.Add(entity);
				}
			}


			// The base-set, station and train blocks must run after the three caches are built,
			// because they draw from those caches rather than from the full databases.
			if (cardPackData.forcedBaseSet > 0)
			{
				currentAmount = cardPackData.forcedBaseSetMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedBaseSet * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedBaseSet; i < count; i++)
				{
					// Base-set picks come only from recipe component cards.
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<BaseCardData>(cardCache, cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedBlueprint > 0)
			{
				currentAmount = cardPackData.forcedBlueprintMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedBlueprint * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedBlueprint; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<CoasterStationData>(CardDatabase.BlueprintCoasterDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedColor > 0)
			{
				currentAmount = cardPackData.forcedColorMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedColor * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedColor; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<CoasterColorData>(CardDatabase.CoasterColorDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedSpecialnsert > 0)
			{
				currentAmount = cardPackData.forcedSpecialnsertMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedSpecialnsert * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedSpecialnsert; i < count; i++)
				{
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<CoasterSpecialInsertData>(CardDatabase.CoasterSpecialInsertDatabase.Cast<BaseCardData>().ToList(), cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedStation > 0)
			{
				currentAmount = cardPackData.forcedStationMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedStation * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedStation; i < count; i++)
				{
					// Stations come from nonRecipeStations, so recipe stations never appear through
					// forcedStation.
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<CoasterStationData>(nonRecipeStations, cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			if (cardPackData.forcedTrain > 0)
			{
				currentAmount = cardPackData.forcedTrainMultiplier;
				cardTotal = Mathf.RoundToInt(cardPackData.forcedTrain * cardAmountMultiplier * currentAmount);
				tempCards.Clear();

				// Collect a number of cards to refer from 
				for (int i = 0, count = cardPackData.forcedTrain; i < count; i++)
				{
					// Trains come from nonRecipeTrains, so recipe trains never appear through
					// forcedTrain.
					tempCards.Add(CardDatabase.GetWeightedRandomCardOfType<CoasterTrainData>(nonRecipeTrains, cardPackData));
				}

				// Loop through until our card total is met ...
				if (0 < tempCards.Count && tempCards[0] != null)
				{
					currentCard = 0;

					for (int i = 0; i < cardTotal; i += currentAmount)
					{
						// Reset to first card in our cards list .. the more multipler is probably higher then the amount
						if (currentCard == tempCards.Count)
						{
							currentCard = 0;
							currentAmount = 1;
						}

						if (currentCard < tempCards.Count)
						{
							// Add Card ...
							this.AddCard(tempCards[currentCard], currentAmount);
						}
						currentCard++;
					}
				}
			}

			// Get all cards listed in forcedCardId string ...
			for (int i = 0, count = cardPackData.forcedCardId.Length; i < count; i++)
			{
				AddCard(CardDatabase.GetCardByIdentificationName(cardPackData.forcedCardId[i]), cardPackData.forcedCardMultiplier);
			}

			// The fill or trim must come after every forced addition, because GetTotalCards
			// measures what the forced rules already put in the pack.
			int packCardTotal = Mathf.RoundToInt(cardPackData.total * cardAmountMultiplier);
			// Worked example: total 10, cardAmountMultiplier 1.5 and 12 forced cards give 15 - 12 = 3 to fill.
			// With 17 forced cards the result is -2, and Common entries are trimmed instead.
			int amountToFill = packCardTotal - GetTotalCards(); // Find number of cards needed to fill minimum ... (or remove .. dupe filtering .. etc)

			// Fill any remaining cards necessary to meet minimum count ...
			if (amountToFill > 0)
			{
				// The filler weights are draw counts, not probabilities. fillerWeightCommon 3 and
				// fillerWeightRare 1 put about three Common picks for every Rare one into the
				// pool. Null draws are dropped, so the pool can end up empty.
				List<BaseCardData> entitiesToFill = new List<BaseCardData>();
				for (int i = 0, count = cardPackData.fillerWeightCommon; i < count; i++)
				{
					BaseCardData entity = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Common, cardPackData);
					if (entity != null)
						entitiesToFill.Add(entity);
				}
				for (int i = 0, count = cardPackData.fillerWeightRare; i < count; i++)
				{
					BaseCardData entity = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Rare, cardPackData);
					if (entity != null)
						entitiesToFill.Add(entity);
				}
				for (int i = 0, count = cardPackData.fillerWeightEpic; i < count; i++)
				{
					BaseCardData entity = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Epic, cardPackData);
					if (entity != null)
						entitiesToFill.Add(entity);
				}
				for (int i = 0, count = cardPackData.fillerWeightLegendary; i < count; i++)
				{
					BaseCardData entity = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Legendary, cardPackData);
					if (entity != null)
						entitiesToFill.Add(entity);
				}

				// With an empty pool the pack stays short of its total, and nothing else is added.
				if (entitiesToFill.Count > 0)
				{
					tempCards.Clear();

					// Collect a number of cards to refer from 
					for (int i = 0, count = cardPackData.maxFillerAmount; i < count; i++)
					{
						// maxFillerAmount caps how many filler picks are made. Picks can
						// repeat, since Random.Range with ints excludes the upper bound but is
						// drawn independently each time. A value of 0 leaves tempCards empty and
						// no filler is added.
						tempCards.Add(entitiesToFill[UnityEngine.Random.Range(0, entitiesToFill.Count)]);
					}

					// Loop through until our card total is met ...
					if (0 < tempCards.Count && tempCards[0] != null)
					{
						currentCard = 0;

						// Filler always adds single cards, so exactly amountToFill copies are
						// added, cycling through the picks.
						for (int i = 0; i < amountToFill; i++)
						{
							// Reset to first card in our cards list .. the more multipler is probably higher then the amount
							if (currentCard == tempCards.Count)
							{
								currentCard = 0;
							}

							if (currentCard < tempCards.Count)
							{
								// Add Card ...
								this.AddCard(tempCards[currentCard], 1);
							}
							currentCard++;
						}
					}
				}
			}
			// Remove cards necessary to meet minimum count ...
			else if (amountToFill < 0)
			{
				// Only Common cards are trimmed. A pack without enough Common entries stays above
				// its total.
				RemoveCardsOfRarity(CardRarityEnum.Common, -amountToFill);
			}
		}

		// Load up the found json data ...
		public static void LoadCardPackDatabase()
		{
			// This must run before any pack is deserialized or looked up, because
			// OnDeserializedMethod and the lookup helpers read these statics.
			cardPackDatabase = GameDataManager.GetListFromDatabase<CardPack>("CardPackData");
			cardPackDictionary = new Dictionary<string, CardPack>();

			for (int i = 0, count = cardPackDatabase.Count; i < count; i++)
			{
				CardPack cardPack = cardPackDatabase[i];
				// Dictionary.Add throws on a repeated identificationName, so pack ids in
				// CardPackData must be unique.
				cardPackDictionary.Add(cardPack.identificationName, cardPack);
			}
		}

		/// <summary>
		/// Converts a card pack into a card pack instance.
		/// </summary>
		/// <returns>The card pack instance.</returns>
		/// <param name="cardPackData">Card pack data.</param>
		public static CardPack CreateCardPack(CardPack cardPackData)
		{
			// Generate adds on top of whatever cards already exist, so each pack instance is built
			// from a fresh object.
			CardPack cardPack = new CardPack();

			// Generate the pack ...
			cardPack.Generate(cardPackData);

			return cardPack;
		}

		public static CardPack GetRandomCardPack()
		{
			// The database must hold at least one pack. Random.Range(0, 0) returns 0, and indexing
			// an empty list throws.
			return cardPackDatabase[UnityEngine.Random.Range(0, cardPackDatabase.Count)];
		}

		public static CardPack GetRandomCardPackOfPackType(PackTypeEnum packType)
		{
			List<CardPack> tempPackDatabase = new List<CardPack>();

			for (int i = 0, count = cardPackDatabase.Count; i < count; i++)
			{
				CardPack cardPack = cardPackDatabase[i];

				if (cardPack.packType != packType)
					continue;

				tempPackDatabase.Add(cardPack);
			}

			// Returns null rather than throwing when no pack has the requested type, so callers
			// must check the result.
			if (tempPackDatabase.Count == 0)
				return null;

			return tempPackDatabase[UnityEngine.Random.Range(0, tempPackDatabase.Count)];
		}

		public static CardPack GetCardPackOfPackId(string packId)
		{
			// Returns null for unknown ids, so callers must check the result.
			if (cardPackDictionary.ContainsKey(packId))
				return cardPackDictionary[packId];

			return null;
		}

		[System.Runtime.Serialization.OnDeserializedAttribute]
		internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
		{
			// This relinks a saved pack to its template by name. It needs cardPackDatabase to be
			// loaded first, and it leaves cardPackData null if the name is no longer present.
			this.cardPackData = cardPackDatabase.Find(e => e.identificationName.Equals(this.identificationName));
		}

		/// <summary>
		/// Each card id has at most one entry. Repeated adds merge into that entry's amount, which
		/// keeps GetTotalCards a plain sum.
		/// </summary>
		public void AddCard(BaseCardData entity, int amount)
		{
			if (entity != null)
			{
				// Locate and (i) existing card in the pack ...
				Card card = GetCardById(entity.identificationName);

				// If we have this card in the pack ... (i) amount ...
				if (card != null)
				{
					card.amount += amount;
				}
				// Otherwise; we dont have any of this card so lets create one for it ...
				else
				{
					this.cards.Add(new Card(entity, amount));
				}
			}
		}

		/// <summary>
		/// amount counts entries, not copies. Removing one entry drops all of its copies, so a trim
		/// can remove more cards than requested. Entries are scanned from the end of the list, so
		/// the most recently added ones go first.
		/// </summary>
		public void RemoveCardsOfRarity(CardRarityEnum rarity, int amount)
		{
			if (amount <= 0)
				return;

			// Walking backwards keeps the remaining indices valid after RemoveAt.
			for (int currentAmount = 0, count = cards.Count - 1; count >= 0 && currentAmount < amount; count--)
			{
				if (cards[count].entityData.cardRarity == rarity)
				{
					cards.RemoveAt(count);
					currentAmount++;
				}
			}
		}

		public int GetTotalCards()
		{
			int total = 0;

			for (int i = 0, count = cards.Count; i < count; i++)
			{
				Card card = cards[i];
				total += card.amount;
			}

			return total;
		}

		public void OpenPack()
		{
			// Analytics event ...
			string eventName = AnalyticsConstants.CardPackOpeningEventName;
			Dictionary<string, object> eventValues = new Dictionary<string, object>();
			eventValues.Add("cardPackOpeningType", identificationName);
			// The quantity is the sum of amounts, not the number of distinct entries.
			eventValues.Add("cardPackOpeningQuantity", GetTotalCards());

			AnalyticsWrapper.SendEvent(eventName, eventValues);

			// Add all cards in the card pack to our card inventory ...
			List<Card> cardsForMission = new List<Card>();
			for (int i = 0, count = cards.Count; i < count; i++)
			{
				Card cardTemp = cards[i];

				// If the player already owns this card, only the amount is merged. Otherwise the
				// pack's own Card object is handed to the inventory.
				Card card = cardTemp.entityData.GetCard();
				if (card != null)
				{
					card.amount += cardTemp.amount;
				}
				else
				{
					// Add ...
					CardInventory.Instance.AddCard(cardTemp);
				}

				cardsForMission.Add(cardTemp);
			}

			// Save the card inventory ...
			CardInventory.Instance.SaveCardInventory();

			// Mission events are spread over frames, so they may still be firing after OpenPack
			// returns. The inventory is already saved by then.
			CoroutineRunner.RunCoroutine(DispatchMissionEvents(cardsForMission));

			MainHUDView.RefreshRedBadge();
		}

		/// <summary>
		/// One AcquireCard event is sent per frame, carrying each entry's amount. The single
		/// OpenPack goal is sent only after all of them.
		/// </summary>
		IEnumerator DispatchMissionEvents(List<Card> cardsForMission)
		{
			for (int i = 0, count = cardsForMission.Count; i < count; i++)
			{
				cardsForMission[i].entityData.DispatchMissionEvent(MissionActionEnum.AcquireCard, cardsForMission[i].amount);

				yield return null;
			}

			EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, new MissionActionGoal(MissionActionEnum.OpenPack, MissionGoalEnum.Specific, 1, identificationName, CardTypeEnum.None, string.Empty, string.Empty, CardRarityEnum.None, FoodTypeEnum.None, UtilityTypeEnum.None, CoasterTypeEnum.None));
		}

		public Card GetCardById(string identificationName)
		{
			for (int i = 0, count = cards.Count; i < count; i++)
			{
				Card entity = cards[i];
				// The null checks let entries whose data is missing be skipped rather than
				// throwing during a lookup.
				if (entity != null && entity.entityData != null && entity.entityData.identificationName == identificationName)
				{
					return entity;
				}
			}

			return null;
		}
	}
}
