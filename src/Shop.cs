/*
 * Keeps the player's shop record (bought pack ids and the starter pack start time) in a lazily
 * created singleton, beside static lookup tables of categories, packs and per-level article
 * amounts read from game data. Initialize must run first: it fills the tables, then LoadShop sets
 * isLoaded, which SaveShop requires before any write. Setters and AddPurchasedPack save at once,
 * so they depend on that order too. GetShopPacks filters the pack table for display, and
 * ShopPack.GetArticleAmount resolves a pack's article count for the current player level.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.DeLorean;

public class Shop
{
	/// <summary>
	/// Passed to TimeManager.IsTimeOver together with StarterPackStart to decide whether the
	/// starter pack window has ended.
	/// </summary>
	public const int STARTER_PACK_DURATION = 2880;

	private System.DateTime? starterPackStart = null;
	/// <summary>
	/// The setter saves immediately, so setting it before LoadShop closes the game through
	/// SaveShop.
	/// </summary>
	public System.DateTime? StarterPackStart {
		get { return starterPackStart; }
		set { starterPackStart = value; SaveShop();}
	}

	private List<string> purchasedPack = new List<string>();
	/// <summary>
	/// Returns the live list; adding to it directly skips saving, so use AddPurchasedPack.
	/// </summary>
	public List<string> PurchasedPack {
		get { return purchasedPack; }
	}

	public void AddPurchasedPack(string p) {
		purchasedPack.Add(p);
		SaveShop();
	}

	/// <summary>
	/// Only held in memory here; LoadShop does not restore it.
	/// </summary>
	private bool hasPurchasedItem = false;
	public bool HasPurchasedItem {
		get { return hasPurchasedItem; }
		set { hasPurchasedItem = value; }
	}
	private Shop() {}

	private static Shop instance;

	/// <summary>
	/// Built on first access; after Dispose the next access makes a fresh instance with isLoaded
	/// false, which must be loaded again before saving.
	/// </summary>
	public static Shop Instance{
		get{ 
			if (instance == null){
				instance = new Shop ();
			}
			return instance;
		}
	}

	public void Dispose(){
		instance = null;
	}

	/// <summary>
	/// These tables are static, so they are shared by every instance and survive Dispose.
	/// </summary>
	[System.NonSerialized]
	public static List<ShopCategory> shopCategoryDatabase;
	[System.NonSerialized]
	public static List<ShopPack> shopPackDatabase;
	[System.NonSerialized]
	public static Dictionary<string, ShopPack> shopPackDictionary;
	[System.NonSerialized]
	public static Dictionary<string, List<ShopPackArticleByLevel>> shopPackArticleByLevelkDatabase;

	private bool isLoaded = false;

	/// <summary>
	/// The tables load before LoadShop, so GetShopPacks and GetArticleAmount have data once
	/// Initialize returns.
	/// </summary>
	public void Initialize(){
		LoadShopCategoryDatabase ();
		LoadShopPackDatabase ();
		LoadShopPackArticleByLevelDatabase ();
		LoadShop ();
	}

	public static void LoadShopCategoryDatabase(){
		shopCategoryDatabase = GameDataManager.GetListFromDatabase<ShopCategory>("ShopCategory");
	}

	public static void LoadShopPackDatabase(){
		shopPackDatabase = GameDataManager.GetListFromDatabase<ShopPack> ("ShopPack");
		shopPackDictionary = new Dictionary<string, ShopPack> ();
		for (int i = 0, imax=shopPackDatabase.Count; i<imax; i++){
			ShopPack sp = shopPackDatabase[i];
			// Dictionary.Add throws if two rows share an identificationtName.
			shopPackDictionary.Add (sp.identificationtName, sp);
		}
	}

	/// <summary>
	/// Returns null for an unknown id; it needs LoadShopPackDatabase to have run first.
	/// </summary>
	public static ShopPack GetShopPackOfId(string id) {
		if (shopPackDictionary.ContainsKey (id))
			return shopPackDictionary [id];

		return null;
	}

	/// <summary>
	/// Groups rows by pack id in table order; GetArticleAmount takes the first row whose level
	/// range fits, so overlapping ranges resolve to the earlier row.
	/// </summary>
	public static void LoadShopPackArticleByLevelDatabase(){
		List<ShopPackArticleByLevel> tmp = GameDataManager.GetListFromDatabase<ShopPackArticleByLevel> ("ShopPackArticleByLevel");
		shopPackArticleByLevelkDatabase = new Dictionary<string, List<ShopPackArticleByLevel>> ();
		for (int i = 0, imax=tmp.Count; i<imax; i++){
			ShopPackArticleByLevel sp = tmp[i];

			if (!shopPackArticleByLevelkDatabase.ContainsKey (sp.identificationtName)) {
				shopPackArticleByLevelkDatabase.Add (sp.identificationtName, new List<ShopPackArticleByLevel> ());
			}
			shopPackArticleByLevelkDatabase [sp.identificationtName].Add (sp);
		}
	}

	/// <summary>
	/// A pack is listed when it is active, unlocked at the player's level, and either non-seasonal
	/// (empty string) or matching the current season. Promo packs are also dropped once bought, and
	/// the welcome pack is dropped when its window is closed. An empty promos array lists every
	/// eligible pack, including bought ones.
	/// </summary>
	public List<ShopPack> GetShopPacks(string[] promos){
		List<ShopPack> tmpList = new List<ShopPack>();
		if (shopPackDatabase != null) {
			for (int i=0, imax=shopPackDatabase.Count; i<imax; i++) {
				var sp = shopPackDatabase[i];
				if (sp.isActive && sp.levelUnlock <= Account.Instance.PlayerLevel && (sp.seasonal == string.Empty || sp.seasonal == SeasonalManager.Instance.Seasonal)) {

					bool isPromo = false;
					for(int j =0, jmax=promos.Length;j<jmax;j++) {
						if (promos[j] == sp.identificationtName) {
							isPromo = true;
						}
					}

					// Packs not named in promos are listed even if already purchased.
					if (isPromo) {
						if (Shop.Instance.PurchasedPack.Contains (sp.identificationtName)) {
							continue;
						}
						if (sp.identificationtName == "CardPack_Welcome" && !Shop.Instance.IsStarterPackAllowed()) {
							continue;
						}
					}

					tmpList.Add(sp);
				}
			}
		}
		return tmpList;
	}

	public void SaveShop(){
		// Writing before loading would overwrite the stored record with defaults, so the game
		// closes instead.
		if (!isLoaded) {
			ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString ("error_save_before_load"), "Shop:SaveShop");
			return;
		}
		Evrivik.RCTM.SaveManager.SaveData<Shop, ShopSaveData>.CreateSaveDataObject (this).Save ();
	}
	public void LoadShop()
	{
		// Set before reading, so a player with no save data can still save.
		isLoaded = true;
		ShopSaveData ssd = Evrivik.RCTM.SaveManager.SaveData<Shop, ShopSaveData>.LoadSaveData ();

		// With no save data, the fields keep their defaults: an empty list and no start time.
		if (ssd == null) {
			return;
		}

		purchasedPack = new List<string> ();
		if(ssd.purchasedPack != null) {
			purchasedPack.AddRange(ssd.purchasedPack);
		}
		starterPackStart = JsonUtilityX.String2DateTime(ssd.starterPackStart);
	}

	/// <summary>
	/// Clears the HUD, reduces it to the info view and hides the trays before adding the shop view
	/// with the requested tab, then switches the game state to the clean UI state.
	/// </summary>
	public void OpenShopUi(ShopCategoryEnum defaultCategory = ShopCategoryEnum.None) {
		MainHUDView.ClearScreen();

		ViewManager vm = ViewManager.Instance;
		vm.UpdateView(Views.MainHUD, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
		vm.RemoveView(Views.ToggleTrays);
		vm.AddView(Views.Shop, defaultCategory);
		EventSystem.Dispatch(GameStateEvent.CleanUIGameState);
	}
	/// <summary>
	/// Restores the action bar only if it is missing, so it is never added twice, and then puts the
	/// game back in its normal state.
	/// </summary>
	public void CloseShopUi() {
		ViewManager vm = ViewManager.Instance;
		vm.RemoveView(Views.Shop);
		if (!vm.IsActiveView(Views.Actionbar)) {
			vm.AddView(Views.Actionbar);
		}
		vm.AddView(Views.ToggleTrays);
		EventSystem.Dispatch(GameStateEvent.NormalGameState);
	}

	/// <summary>
	/// Also starts the window: the first call after the intro tutorial is completed stores the
	/// current time through the saving setter. The pack is then allowed while it is unbought, the
	/// clock has a value and STARTER_PACK_DURATION has not elapsed since the start. Before the
	/// tutorial is done it stays false.
	/// </summary>
	public bool IsStarterPackAllowed() {
		if (!starterPackStart.HasValue) {
			if (TutorialManager.Instance.IsSequenceCompleted(TutorialSequenceEnum.TutorialSequence__01DeLoreanIntro)) {
				Instance.StarterPackStart = TimeManager.Instance.GetDateTime();
			}
		}
		return !PurchasedPack.Contains("CardPack_Welcome") && starterPackStart.HasValue && TimeManager.Instance.GetDateTime().HasValue && !TimeManager.Instance.IsTimeOver(STARTER_PACK_DURATION, StarterPackStart);
	}
}


[System.Serializable]
public class ShopCategory {
	public ShopCategoryEnum shopCategory;
	public bool isActive;
	public string displayName;

	public ShopCategory(){}
	public ShopCategory(ShopCategory shopCategory){
		this.shopCategory = shopCategory.shopCategory;
		this.isActive = shopCategory.isActive;
		this.displayName = shopCategory.displayName;
	}
}

[System.Serializable]
public class ShopPack {
	public string identificationtName;
	public bool isActive;
	public int levelUnlock;
	public string seasonal;
	public string displayName = string.Empty;
	public ShopCategoryEnum shopCategory;
	public string displayedImage = string.Empty;
	public string badge = string.Empty;
	public string sticker = string.Empty;
	public string stickerColor = string.Empty;
	public CurrencyTypeEnum priceType;
	public float pastPrice;
	public float price;
	public int pastArticleAmountCoins;
	public int articleAmountCoins;
	public int pastArticleAmountTickets;
	public int articleAmountTickets;
	public string articlePack = string.Empty;

	public ShopPack(){}
	public ShopPack(ShopPack shopPack){
		this.identificationtName = shopPack.identificationtName;
		this.isActive = shopPack.isActive;
		this.levelUnlock = shopPack.levelUnlock;
		this.seasonal = shopPack.seasonal;
		this.displayName = shopPack.displayName;
		this.shopCategory = shopPack.shopCategory;
		this.displayedImage = shopPack.displayedImage;
		this.badge = shopPack.badge;
		this.sticker = shopPack.sticker;
		this.stickerColor = shopPack.stickerColor;
		this.priceType = shopPack.priceType;
		this.pastPrice = shopPack.pastPrice;
		this.price = shopPack.price;
		this.pastArticleAmountCoins = shopPack.pastArticleAmountCoins;
		this.articleAmountCoins = shopPack.articleAmountCoins;
		this.pastArticleAmountTickets = shopPack.pastArticleAmountTickets;
		this.articleAmountTickets = shopPack.articleAmountTickets;
		this.articlePack = shopPack.articlePack;
	}
	/// <summary>
	/// Returns true only when a per-level row matched. For example, with rows 1 to 5 and 6 to 10,
	/// level 7 takes the second row's amounts. Otherwise it falls back to the pack's own fields
	/// when exactly one of tickets or coins is positive. If both or neither are positive, both
	/// outputs are 0.
	/// </summary>
	public bool GetArticleAmount(out int articleAmount, out int pastArticleAmount) {
		if (Shop.shopPackArticleByLevelkDatabase.ContainsKey (identificationtName)) {
			List<ShopPackArticleByLevel> tmp = Shop.shopPackArticleByLevelkDatabase [identificationtName];
			for (int i = 0, imax = tmp.Count; i < imax; i++) {
				ShopPackArticleByLevel sp = tmp [i];
				if(sp.minLevel <= Account.Instance.PlayerLevel && Account.Instance.PlayerLevel <= sp.maxLevel) {
					articleAmount = sp.articleAmount;
					pastArticleAmount = sp.pastArticleAmount;
					return true;
				}
			}
		}
		if ((articleAmountTickets > 0 && articleAmountCoins <= 0) || (articleAmountTickets <= 0 && articleAmountCoins > 0)) {
			if (articleAmountTickets > 0) {
				articleAmount = articleAmountTickets;
				pastArticleAmount = pastArticleAmountTickets;
			} else {
				articleAmount = articleAmountCoins;
				pastArticleAmount = pastArticleAmountCoins;
			}
		} else {
			articleAmount = 0;
			pastArticleAmount = 0;
		}

		return false;
	}
}

[System.Serializable]
public class ShopPackArticleByLevel {
	public string identificationtName;
	public int minLevel;
	public int maxLevel;
	public int pastArticleAmount;
	public int articleAmount;
	public string seasonal;

	public ShopPackArticleByLevel(){}
	public ShopPackArticleByLevel(ShopPackArticleByLevel shopPackArticleByLevel){
		this.identificationtName = shopPackArticleByLevel.identificationtName;
		this.minLevel = shopPackArticleByLevel.minLevel;
		this.maxLevel = shopPackArticleByLevel.maxLevel;
		this.pastArticleAmount = shopPackArticleByLevel.pastArticleAmount;
		this.articleAmount = shopPackArticleByLevel.articleAmount;
	}
}
