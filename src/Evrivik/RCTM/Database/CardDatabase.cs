/*
 * Loads card definitions from named data tables once, drops entries whose isIn flag is false, and
 * keeps the rest in static lists grouped by kind. It also builds combined lists and a dictionary
 * keyed by identificationName. InitializeDatabase must run before any lookup or draw, because the
 * combined lists and the dictionary stay null until then. It also hands park-entity cards to the
 * naming manager and loads the upgrade, recipe and build-menu tables. The weighted draw methods
 * scan a list once, filter each card by level, season, achievement and pack rules, and pick one
 * card in proportion to its weight.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Database
{
	public class CardDatabase
	{
		// temporary usage
		private static List<RideData> rideDatabase;
		/// <summary>
		/// Each list is static and shared by all callers. The properties below return these same
		/// list objects, so adding to or removing from a returned list changes the data every
		/// caller sees.
		/// </summary>
		private static List<RestoData> restoDatabase;
		private static List<ShopData> shopDatabase;
		private static List<CoasterStationData> coasterStationDatabase;
		private static List<CollectiblePEData> collectibleDatabase;
		private static List<PropData> propDatabase;
		private static List<MaintenanceData> maintenanceDatabase;
		private static List<InfoBoothData> infoBoothDatabase;
		private static List<JanitorBoothData> janitorBoothDatabase;
		private static List<InfluenceablePEData> influenceableDatabase;
		private static List<BaseParkEntityData> placeableDatabase;
		private static List<BathroomData> bathroomDatabase;
		private static List<BaseParkEntityData> utilityDatabase;
		private static List<BYOCoasterData> byoCoasterDatabase;
		private static List<BlueprintCoasterData> blueprintCoasterDatabase;
		private static List<BaseCoasterData> coasterDatabase;
		private static List<CoasterTrainData> coasterTrainDatabase;
		private static List<CoasterBaseSetData> coasterBaseSetDatabase;
		private static List<CoasterChainAndBreakData> coasterChainAndBreakDatabase;
		private static List<CoasterSpecialInsertData> coasterSpecialInsertDatabase;
		private static List<CoasterTrainModifierData> coasterTrainModifierDatabase;
		private static List<CoasterStationModifierData> coasterStationModifierDatabase;
		private static List<BaseCardData> coasterPartDatabase;
		private static List<CoasterColorData> coasterColorDatabase;
		
		// final database
		private static List<BaseCardData> allCardDatabase;
		/// <summary>
		/// Built from allCardDatabase. Each key maps to one card, so identificationName must be
		/// unique across every table that feeds allCardDatabase.
		/// </summary>
		private static Dictionary<string, BaseCardData> allCardDictionary;
		
		// extra database
		[System.NonSerialized]
		public static List<CardPerRarityData> cardPerRarityDatabase;
		/// <summary>
		/// LoadUpgradeDatabase fills the common, rare, epic and legendary parameter lists from four
		/// separate tables that share one row type.
		/// </summary>
		[System.NonSerialized]
		public static List<CardRarityParameterData> cardCommonParameterDatabase;
		[System.NonSerialized]
		public static List<CardRarityParameterData> cardRareParameterDatabase;
		[System.NonSerialized]
		public static List<CardRarityParameterData> cardEpicParameterDatabase;
		[System.NonSerialized]
		public static List<CardRarityParameterData> cardLegendaryParameterDatabase;
		[System.NonSerialized]
		public static List<CoasterRecipe> coasterRecipeDatabase;
		[System.NonSerialized]
		public static List<BuildMenuFilter> buildMenuFilterDatabase;
		/// <summary>
		/// Filled by LoadBuildMenuFilterDatabase with one entry per subFilter value.
		/// </summary>
		[System.NonSerialized]
		public static Dictionary<string, BuildMenuFilter> buildMenuFilterBySubFilter;

		// class properties. reference to Database variables
		public static List<RideData> RideDatabase {
			// This property and every other list property return null until InitializeDatabase has
			// run.
			get { 
				return rideDatabase;
			}
		}
		public static List<RestoData> RestoDatabase {
			get { 
				return restoDatabase; 
			}
		}
		public static List<ShopData> ShopDatabase {
			get { 
				return shopDatabase; 
			}
		}
		public static List<CoasterStationData> CoasterStationDatabase {
			get { 
				return coasterStationDatabase; 
			}
		}
		public static List<CollectiblePEData> CollectibleDatabase {
			get { 
				return collectibleDatabase; 
			}
		}
		public static List<PropData> PropDatabase {
			get { 
				return propDatabase; 
			}
		}
		public static List<MaintenanceData> MaintenanceDatabase {
			get { 
				return maintenanceDatabase; 
			}
		}
		public static List<InfoBoothData> InfoBoothDatabase {
			get { 
				return infoBoothDatabase; 
			}
		}
		public static List<JanitorBoothData> JanitorBoothDatabase {
			get { 
				return janitorBoothDatabase; 
			}
		}
		public static List<InfluenceablePEData> InfluenceableDatabase {
			get { 
				return influenceableDatabase; 
			}
		}
		public static List<BaseParkEntityData> PlaceableDatabase {
			get { 
				return placeableDatabase;
			}
		}
		public static List<BathroomData> BathroomDatabase {
			get {
				return bathroomDatabase;
			}
		}
		public static List<BaseParkEntityData> UtilityDatabase {
			get {
				return utilityDatabase;
			}
		}
		public static List<BYOCoasterData> BYOCoasterDatabase {
			get { 
				return byoCoasterDatabase;
			}
		}
		public static List<BlueprintCoasterData> BlueprintCoasterDatabase {
			get { 
				return blueprintCoasterDatabase;
			}
		}
		public static List<BaseCoasterData> CoasterDatabase {
			get { 
				return coasterDatabase;
			}
		}
		public static List<CoasterTrainData> CoasterTrainDatabase {
			get { 
				return coasterTrainDatabase;
			}
		}
		public static List<CoasterBaseSetData> CoasterBaseSetDatabase {
			get { 
				return coasterBaseSetDatabase;
			}
		}	
		public static List<CoasterChainAndBreakData> CoasterChainAndBreakDatabase {
			get { 
				return coasterChainAndBreakDatabase;
			}
		}
		public static List<CoasterSpecialInsertData> CoasterSpecialInsertDatabase {
			get { 
				return coasterSpecialInsertDatabase;
			}
		}
		public static List<CoasterStationModifierData> CoasterStationModifierDatabase {
			get { 
				return coasterStationModifierDatabase;
			}
		}
		public static List<CoasterTrainModifierData> CoasterTrainModifierDatabase {
			get { 
				return coasterTrainModifierDatabase;
			}
		}
		public static List<BaseCardData> CoasterPartDatabase {
			get { 
				return coasterPartDatabase;
			}
		}
		public static List<CoasterColorData> CoasterColorDatabase {
			get { 
				return coasterColorDatabase;
			}
		}
		public static List<BaseCardData> AllCardDatabase
		{
			get {
				return allCardDatabase;
			}
		}
		public static Dictionary<string, BaseCardData> AllCardDictionary
		{
			get {
				return allCardDictionary;
			}
		}
		
		// initialization
		public static void InitializeDatabase(){
			// This guard makes initialization run only once per process. After the first call sets
			// allCardDatabase, later calls return at once and nothing is reloaded.
			if (allCardDatabase != null) {
				return;
			}
			
			// initializing all the databases
			rideDatabase = InitializeDatabase<RideData>("ParkEntityRides");
			restoDatabase = InitializeDatabase<RestoData>("ParkEntityResto");
			shopDatabase = InitializeDatabase<ShopData>("ParkEntityShop");
			coasterStationDatabase=InitializeDatabase<CoasterStationData>("ParkEntityCoasterBaseStation");
			
			// Each grouped list must be built after its source lists are loaded. Cast only
			// reinterprets references, so the same card objects appear in several lists at once.
			collectibleDatabase = new List<CollectiblePEData>();
			collectibleDatabase.AddRange(rideDatabase.Cast<CollectiblePEData>());
			collectibleDatabase.AddRange(restoDatabase.Cast<CollectiblePEData>());
			collectibleDatabase.AddRange(shopDatabase.Cast<CollectiblePEData>());
			collectibleDatabase.AddRange(coasterStationDatabase.Cast<CollectiblePEData>());
			
			bathroomDatabase = InitializeDatabase<BathroomData>("ParkEntityToilet");
			
			propDatabase = InitializeDatabase<PropData>("ParkEntityProp");
			maintenanceDatabase = InitializeDatabase<MaintenanceData>("ParkEntityMaintenance");
			infoBoothDatabase = InitializeDatabase<InfoBoothData>("ParkEntityInfo");
			janitorBoothDatabase = InitializeDatabase<JanitorBoothData>("ParkEntityJanitor");
			
			// Influenceable groups props with the maintenance, info and janitor booths; those
			// three booth lists also feed utilityDatabase below.
			influenceableDatabase = new List<InfluenceablePEData>();
			influenceableDatabase.AddRange(propDatabase.Cast<InfluenceablePEData>());
			influenceableDatabase.AddRange(maintenanceDatabase.Cast<InfluenceablePEData>());
			influenceableDatabase.AddRange(infoBoothDatabase.Cast<InfluenceablePEData>());
			influenceableDatabase.AddRange(janitorBoothDatabase.Cast<InfluenceablePEData>());
			
			// Placeable covers collectibles, bathrooms and influenceables, so coaster station
			// cards reach placeableDatabase through collectibleDatabase.
			placeableDatabase = new List<BaseParkEntityData>();
			placeableDatabase.AddRange(collectibleDatabase.Cast<BaseParkEntityData>());
			placeableDatabase.AddRange(bathroomDatabase.Cast<BaseParkEntityData>());
			placeableDatabase.AddRange(influenceableDatabase.Cast<BaseParkEntityData>());

			utilityDatabase = new List<BaseParkEntityData>();
			utilityDatabase.AddRange(bathroomDatabase.Cast<BaseParkEntityData>());
			utilityDatabase.AddRange(maintenanceDatabase.Cast<BaseParkEntityData>());
			utilityDatabase.AddRange(infoBoothDatabase.Cast<BaseParkEntityData>());
			utilityDatabase.AddRange(janitorBoothDatabase.Cast<BaseParkEntityData>());

			byoCoasterDatabase = InitializeDatabase<BYOCoasterData>("ParkEntityCoasterBYO");
			blueprintCoasterDatabase = InitializeDatabase<BlueprintCoasterData> ("ParkEntityCoasterBlueprint");
			
			coasterDatabase = new List<BaseCoasterData>();
			coasterDatabase.AddRange(byoCoasterDatabase.Cast<BaseCoasterData>());
			coasterDatabase.AddRange(blueprintCoasterDatabase.Cast<BaseCoasterData>());

			coasterTrainDatabase = InitializeDatabase<CoasterTrainData>("ParkEntityCoasterBaseTrain");
			coasterBaseSetDatabase = InitializeDatabase<CoasterBaseSetData>("ParkEntityCoasterBaseSet");
			coasterChainAndBreakDatabase = InitializeDatabase<CoasterChainAndBreakData>("ParkEntityCoasterChainAndBrake");
			coasterSpecialInsertDatabase = InitializeDatabase<CoasterSpecialInsertData>("ParkEntityCoasterSpecialInsert");
			coasterTrainModifierDatabase = InitializeDatabase<CoasterTrainModifierData>("ParkEntityCoasterTrain");
			coasterStationModifierDatabase = InitializeDatabase<CoasterStationModifierData>("ParkEntityCoasterStation");
			// Station cards are in this list and also in collectibleDatabase. This list is not
			// itself added to allCardDatabase, but each of its member lists reaches it through
			// another path.
			coasterPartDatabase = new List<BaseCardData>();
			coasterPartDatabase.AddRange(coasterStationDatabase.Cast<BaseCardData>().ToList());
			coasterPartDatabase.AddRange(coasterBaseSetDatabase.Cast<BaseCardData>().ToList());
			coasterPartDatabase.AddRange(coasterChainAndBreakDatabase.Cast<BaseCardData>().ToList());
			coasterPartDatabase.AddRange(coasterTrainDatabase.Cast<BaseCardData>().ToList());
			coasterPartDatabase.AddRange(coasterSpecialInsertDatabase.Cast<BaseCardData>().ToList());
			coasterPartDatabase.AddRange(coasterTrainModifierDatabase.Cast<BaseCardData>().ToList());
			coasterPartDatabase.AddRange(coasterStationModifierDatabase.Cast<BaseCardData>().ToList());
			
			
			coasterColorDatabase = InitializeDatabase<CoasterColorData>("ParkEntityCoasterColor");
			
			// combining all the database together
			allCardDatabase = new List<BaseCardData>();
			
			// coaster building items
			allCardDatabase.AddRange(byoCoasterDatabase.Cast<BaseCardData>().ToList());
			allCardDatabase.AddRange(blueprintCoasterDatabase.Cast<BaseCardData>().ToList());
			
			// world building items
			allCardDatabase.AddRange(placeableDatabase.Cast<BaseCardData>().ToList());
			// coasterStationDatabase is not added separately because its cards already came in
			// through placeableDatabase. Adding them again would put each station's
			// identificationName into the dictionary twice.
			allCardDatabase.AddRange(coasterTrainDatabase.Cast<BaseCardData>().ToList());
			allCardDatabase.AddRange(coasterBaseSetDatabase.Cast<BaseCardData>().ToList());
			allCardDatabase.AddRange(coasterChainAndBreakDatabase.Cast<BaseCardData>().ToList());
			allCardDatabase.AddRange (coasterSpecialInsertDatabase.Cast<BaseCardData> ().ToList ());
			allCardDatabase.AddRange(coasterColorDatabase.Cast<BaseCardData>().ToList());
			allCardDatabase.AddRange (coasterTrainModifierDatabase.Cast<BaseCardData> ().ToList ());
			allCardDatabase.AddRange (coasterStationModifierDatabase.Cast<BaseCardData> ().ToList ());
			
			allCardDictionary = new Dictionary<string, BaseCardData>();
			// indexing all cards by identification name
			for (int i=0; i<allCardDatabase.Count; i++) { 
				// Dictionary.Add throws ArgumentException on a repeated identificationName and
				// ArgumentNullException on a null one, which stops initialization at that card.
				allCardDictionary.Add(allCardDatabase[i].identificationName, allCardDatabase[i]);
			}
			
			// initializing naming manager
			List<BaseCardData> parkEntityDataList = new List<BaseCardData>();
			// Only coaster, ride, resto, shop, bathroom and the three booth cards go to the naming
			// manager; props, coaster parts and colors do not.
			parkEntityDataList.AddRange(coasterDatabase.Cast<BaseCardData>());
			parkEntityDataList.AddRange(rideDatabase.Cast<BaseCardData>());
			parkEntityDataList.AddRange(restoDatabase.Cast<BaseCardData>());
			parkEntityDataList.AddRange(shopDatabase.Cast<BaseCardData>());
			parkEntityDataList.AddRange(bathroomDatabase.Cast<BaseCardData>());
			parkEntityDataList.AddRange(maintenanceDatabase.Cast<BaseCardData>());
			parkEntityDataList.AddRange(infoBoothDatabase.Cast<BaseCardData>());
			parkEntityDataList.AddRange(janitorBoothDatabase.Cast<BaseCardData>());
			ParkEntityNamingManager.Instance.InitializeFromDatabase(parkEntityDataList);
			
			// These three loaders have no guard of their own, but from here they run only on the
			// first initialization.
			LoadUpgradeDatabase ();
			LoadCoasterRecipeDatabase ();
			LoadBuildMenuFilterDatabase ();
		}
		
		/// <summary>
		/// Loads the named table as a list of T, removes rows whose isIn flag is false, and returns
		/// the list GameDataManager gave it, edited in place.
		/// </summary>
		public static List<T> InitializeDatabase<T>(string databaseName) where T : BaseCardData {
			List<T> list = GameDataManager.GetListFromDatabase<T>(databaseName);
			// Walking from the end stops RemoveAt from shifting rows that have not been checked
			// yet. A forward loop would skip the row that follows each removal.
			for (int i=list.Count-1; i>=0; i--) {
				// removing all the cards that is invalid
				if(!list[i].isIn) {
					list.RemoveAt(i);
				}
			}
			return list;
		}
		
		/// <summary>
		/// Returns null for a null name or a name with no card. The null check comes first because
		/// Dictionary.ContainsKey throws on a null key.
		/// </summary>
		public static BaseCardData GetCardByIdentificationName(string identificationName) {
			if (identificationName != null && allCardDictionary.ContainsKey(identificationName)) {
				return allCardDictionary[identificationName];
			}
			return null;
		}
		
		/// <summary>
		/// Draws one card from allCardDatabase by weight. Only cards the player's level unlocks,
		/// that are non-seasonal or match the current season, and whose achievementUnlock equals
		/// string.Empty can be drawn; returns null when no card passes. No card-pack rules apply
		/// here, and a null achievementUnlock is not equal to string.Empty, so such a card is
		/// skipped.
		/// </summary>
		public static BaseCardData GetWeightedRandomCard () {
			BaseCardData outputCard = null;
			int weightOffset = 0;
			for (int i=0; i<allCardDatabase.Count; i++) {
				BaseCardData currentCard = allCardDatabase[i];
				// skip if the player level isn't enough to unlocked
				if (Account.Instance.PlayerLevel <currentCard.levelUnlock) {
					continue;
				}
				// skip if the season is not match
				if(currentCard.seasonal!=string.Empty && currentCard.seasonal!=SeasonalManager.Instance.Seasonal) {
					continue;
				}
				
				// skip if the card is not buyable with gold/cash ("Achievements" card)
				if (currentCard.achievementUnlock != string.Empty) {
					continue;
				}
				
				// casting die
				if (Random.Range (0, weightOffset+currentCard.weight) >= weightOffset) {
					outputCard = currentCard;
				}
				// moving the weight offset
				weightOffset += currentCard.weight;
			}
			
			return outputCard;
		}
		
		/// <summary>
		/// The same weighted pick limited to one rarity, with the remaining filters applied by
		/// IsInclude.
		/// </summary>
		public static BaseCardData GetWeightedRandomCardOfRarity(CardRarityEnum rarity, CardPack cardPackData = null) {
			BaseCardData outputCard = null;
			int weightOffset = 0;
			for (int i=0; i<allCardDatabase.Count; i++) {
				BaseCardData currentCard = allCardDatabase[i];
				
				// skip if it's not the right rarity
				if(currentCard.cardRarity != rarity) {
					continue;
				}
				
				if(!IsInclude(currentCard, cardPackData)) {
					continue;
				}
				
				// casting die
				if (Random.Range (0, weightOffset+currentCard.weight) >= weightOffset) {
					outputCard = currentCard;
				}
				// moving the weight offset
				weightOffset += currentCard.weight;
			}
			
			// couldn't find a card since no card which satisfy the seasonal condition. (happen too much wth seasonal random min event)
			// regress into no seasonal card
			if (cardPackData != null && cardPackData.seasonal!=null && cardPackData.seasonal!=string.Empty && outputCard == null) {
				// The retry passes a null pack, so it drops the pack's exclusion flags as well as
				// its season. It recurses at most once, because the null pack fails this
				// condition.
				outputCard = GetWeightedRandomCardOfRarity(rarity, null);
			}
			
			return outputCard;
		}
		
		/// <summary>
		/// Overload that draws from allCardDatabase.
		/// </summary>
		public static BaseCardData GetWeightedRandomCardOfType<T>(CardPack cardPackData = null) {
			return GetWeightedRandomCardOfType<T>(allCardDatabase, cardPackData);
		}
		
		/// <summary>
		/// T has no constraint, and a card counts when it is a T or derives from it, so passing a
		/// base type draws from every card of that kind. Returns null for an empty list or when
		/// nothing passes.
		/// </summary>
		public static BaseCardData GetWeightedRandomCardOfType<T>(List<BaseCardData> list, CardPack cardPackData = null) {
			BaseCardData outputCard = null;
			int weightOffset = 0;
			for (int i=0; i<list.Count; i++) {
				BaseCardData currentCard = list[i];
				// skip if the card type is not the right type
				if(!(currentCard is T)) {
					continue;
				}
				
				if(!IsInclude(currentCard, cardPackData)) {
					continue;
				}
				
				// casting die
				if (Random.Range(0, weightOffset+currentCard.weight) >= weightOffset) {
					outputCard = currentCard;
				}
				// moving the weight offset
				weightOffset += currentCard.weight;
			}
			
			// couldn't find a card since no card which satisfy the seasonal condition. (happen too much wth seasonal random min event)
			// regress into no seasonal card
			if (cardPackData != null && cardPackData.seasonal!=null && cardPackData.seasonal!=string.Empty && outputCard == null) {
				// As in the rarity draw, the retry ignores the pack entirely and stops after one
				// level of recursion.
				outputCard = GetWeightedRandomCardOfType<T>(list, null);
			}
			
			return outputCard;
		}
		
		/// <summary>
		/// Decides whether a card may be drawn for the player now, optionally under a pack's rules;
		/// a null pack skips every pack check.
		/// </summary>
		private static bool IsInclude(BaseCardData card, CardPack cardPackData = null) {
			// optimized order
			if (Account.Instance.PlayerLevel < card.levelUnlock) {
				return false;
			}
			
			// When the pack names a season, only cards of exactly that season pass, so
			// non-seasonal cards are kept out of a seasonal pack. The next check still requires
			// that season to be the current one.
			if (cardPackData != null && cardPackData.seasonal!= null && cardPackData.seasonal != string.Empty && card.seasonal != cardPackData.seasonal) {
				return false;
			}
			
			if(card.seasonal != string.Empty && card.seasonal!=SeasonalManager.Instance.Seasonal) {
				return false;
			}
			
			// skip if the card is not buyable with gold/cash ("Achievements" card)
			if (card.achievementUnlock != null && card.achievementUnlock != string.Empty) {
				return false;
			}
			
			// checking exclusion pack
			if (cardPackData != null) {
				// Each exclude flag removes exactly one cardType. The flags are checked
				// independently, so several can apply to one pack.
				if (cardPackData.excludeBaseSet && card.cardType == CardTypeEnum.BaseSet) {
					return false;
				}
				if(cardPackData.excludeBlueprint && card.cardType == CardTypeEnum.Blueprint) {
					return false;
				}
				if(cardPackData.excludeColor && card.cardType == CardTypeEnum.Color) {
					return false;
				}
				if(cardPackData.excludeFlatRide && card.cardType == CardTypeEnum.FlatRide) {
					return false;
				}
				if(cardPackData.excludeProp && card.cardType == CardTypeEnum.Prop) {
					return false;
				}
				if(cardPackData.excludeResto && card.cardType == CardTypeEnum.Resto) {
					return false;
				}
				if(cardPackData.excludeShop && card.cardType == CardTypeEnum.Shop) {
					return false;
				}
				if(cardPackData.excludeSpecialnsert && card.cardType == CardTypeEnum.SpecialInsert) {
					return false;
				}
				if(cardPackData.excludeStation && card.cardType == CardTypeEnum.Station) {
					return false;
				}
				if(cardPackData.excludeTrain && card.cardType == CardTypeEnum.Train) {
					return false;
				}
				if(cardPackData.excludeUtilities && card.cardType == CardTypeEnum.Utilities) {
					return false;
				}
			}
			
			return true;
		}
		
		// upgrade database, level up excitement & level up coaster variant
		public static void LoadUpgradeDatabase () {
			// Loads five tables with no isIn filtering, and each call reassigns the lists from
			// GameDataManager.
			cardPerRarityDatabase = GameDataManager.GetListFromDatabase<CardPerRarityData> ("CardPerRarity");
			cardCommonParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData> ("CommonCardParameter");
			cardRareParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData> ("RareCardParameter");
			cardEpicParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData> ("EpicCardParameter");
			cardLegendaryParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData> ("LegendaryCardParameter");
		}
		
		// coaster transformation database, best coaster for itself (normal -> hyper, hyper -> giga)
		public static void LoadCoasterRecipeDatabase () {
			// Loaded as-is with no isIn filtering; each row pairs a coaster string with a card
			// string.
			coasterRecipeDatabase = GameDataManager.GetListFromDatabase<CoasterRecipe> ("CoasterRecipe");
		}
		
		/// <summary>
		/// Rebuilds the subFilter index on every call. A repeated subFilter makes Dictionary.Add
		/// throw, and so does a null one.
		/// </summary>
		public static void LoadBuildMenuFilterDatabase () {
			buildMenuFilterDatabase = GameDataManager.GetListFromDatabase<BuildMenuFilter> ("BuildMenuFilter");
			buildMenuFilterBySubFilter = new Dictionary<string, BuildMenuFilter>();
			for(int i=0; i<buildMenuFilterDatabase.Count; i++) {
				buildMenuFilterBySubFilter.Add(buildMenuFilterDatabase[i].subFilter, buildMenuFilterDatabase[i]);
			}
		}
		
		/// <summary>
		/// Counts rides left after isIn filtering whose filter equals type by exact, case-sensitive
		/// comparison, and returns 0 when none match. Reads rideDatabase directly, so
		/// InitializeDatabase must have run.
		/// </summary>
		public static int GetRideCountByType(string type){
			int res = 0;
			int len = rideDatabase.Count;
			for(int i=0; i<len; i++){
				if(rideDatabase[i].filter == type){
					res++;
				}
			}
			return res;
		}
		
		// Get non Special Item placable items (no seasonal, no achievementUnlock)
		public static int GetRegularPlaceableItemsCount(){
			// IsNullOrEmpty is used here, so a null or empty seasonal or achievementUnlock both
			// count as regular.
			int res = 0;
			int len = placeableDatabase.Count;
			for(int i=0; i<len; i++){
				if(!string.IsNullOrEmpty(placeableDatabase[i].seasonal)){
					continue;
				}
				else if(!string.IsNullOrEmpty(placeableDatabase[i].achievementUnlock)){
					continue;
				}
				
				res++;
			}
			return res;
		}
		
		// usage as helper. security if use get card by identification name directly
		public static CoasterSpecialInsertData GetSpecialtyPieceData(string identificationName){
			// Unlike GetCardByIdentificationName, there is no null check, so a null name makes
			// ContainsKey throw. A card of another type also yields null.
			if(allCardDictionary.ContainsKey(identificationName)){
				BaseCardData t = allCardDictionary[identificationName];
				
				if(t is CoasterSpecialInsertData) {
					return (CoasterSpecialInsertData)t;
				}
			}
			return null;
		}
	
		/// <summary>
		/// Linear scan of the special-insert cards that returns the identificationName of the first
		/// card whose coasterType and file both match, or null. If several rows match, the earlier
		/// row wins.
		/// </summary>
		public static string BestGuessSpecialtyPieceId(string file, CoasterTypeEnum coasterType){
			int len = CoasterSpecialInsertDatabase.Count;
			CoasterSpecialInsertData csidData;
			for(int i=0; i<len; i++){
				csidData = CoasterSpecialInsertDatabase[i];
				
				if(csidData.coasterType == coasterType){
					if(csidData.file == file){
						return CoasterSpecialInsertDatabase[i].identificationName;
					}
				}
			}
			
			return null;
		}
	}
	
	/// <summary>
	/// One row of the CardPerRarity table, read by LoadUpgradeDatabase.
	/// </summary>
	[System.Serializable]
	public class CardPerRarityData {
		public CardRarityEnum rarity;
		public int levelAmount;
		public int goldValue;
	}
	
	/// <summary>
	/// Row type shared by the four per-rarity parameter tables.
	/// </summary>
	[System.Serializable]
	public class CardRarityParameterData {
		// level calculation
		public int level;
		public int amountToMerge;
		public int costToMerge;
		
		// prestige
		public int xpGiven;
	}
	
	/// <summary>
	/// One row of the CoasterRecipe table; both fields are kept as plain strings.
	/// </summary>
	[System.Serializable]
	public class CoasterRecipe {
		public string coaster;
		public string card;
	}
	
	/// <summary>
	/// One row of the BuildMenuFilter table; its subFilter is the key in
	/// buildMenuFilterBySubFilter.
	/// </summary>
	[System.Serializable]
	public class BuildMenuFilter {
		public string filter;
		public string subFilter;
		public bool isActive;
		
		// temporary part until the localisation stuff come up
		public string displayName;
		
		/// <summary>
		/// Declaring the copy constructor removes C#'s implicit parameterless one, so this keeps a
		/// no-argument constructor available.
		/// </summary>
		public BuildMenuFilter() {
		}
		
		/// <summary>
		/// Copies each of the four fields, so isActive can be changed on the copy without touching
		/// the source.
		/// </summary>
		public BuildMenuFilter(BuildMenuFilter buildMenuFilter) {
			this.filter = buildMenuFilter.filter;
			this.subFilter = buildMenuFilter.subFilter;
			this.isActive = buildMenuFilter.isActive;
			this.displayName = buildMenuFilter.displayName;
		}
	}
}
