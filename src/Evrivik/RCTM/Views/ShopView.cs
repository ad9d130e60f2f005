/*
 * Builds the shop screen. Start creates one card button per shop pack, with an optional offer-wall
 * card first, then one tab button per active category that has at least one card, and finally
 * applies the requested or first category as the filter. Filter toggles card visibility,
 * highlights the matching tab, refreshes the promo panel and sends analytics. Opening the view
 * resets the purchase flag and starts a connection check, and closing it without a purchase
 * triggers the store-exit video hook.
 */
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Copper;
using Copper.Module.ViewManagerSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Evrivik.RCTM.Analytic;

namespace Evrivik.RCTM.Views { 

	public class ShopView : BaseView {
		public const int VIEW_ID = Copper.Module.ViewManagerSystem.ViewRegistry.SHOP;
		
		[SerializeField] private Transform shopListContent;
		
		[SerializeField] private Transform categoryListContent;
		
		[SerializeField] private GameObject shopButtonPrefab;
		
		[SerializeField] private GameObject categoryButtonPrefab;

        public ShopPromo shopPromo;
		/// <summary>
		/// Holds every card, including the offer-wall card; both the category tabs and the
		/// filtering come from the shopCategory of these cards' packs.
		/// </summary>
		public List<ShopButton> shopButtons = new List<ShopButton>();
		[NonSerialized] private List<CategoryButton> categoryButtons = new List<CategoryButton>();

		/// <summary>
		/// Written only by UpdateView and read only during Start, so the category must be passed
		/// before the first frame to take effect; None means the first tab is selected instead.
		/// </summary>
		private ShopCategoryEnum defaultCategory;
		private ShopCategoryEnum selectedShopCategory;
		private bool shouldDisplayOfferWall = true;
		/// <summary>
		/// Starts true so the first Filter call always applies, even when the requested category
		/// equals the initial value of selectedShopCategory; later calls with an unchanged category
		/// return early.
		/// </summary>
		private bool filterChange = true;

		void Start() {

			// Decided once here; the offer-wall card is created only when this is true.
			shouldDisplayOfferWall = FPSGuard.Instance.ShouldAllowVideoAds;

			// Must run before the category buttons, which are created only for categories that
			// already have a card.
			InitializeShopButton();
			InitializeCategoryButton();


			if(defaultCategory != ShopCategoryEnum.None) {
				Filter(defaultCategory);
			}

			Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, "OpenShop");
		}

		public override void UpdateView(object data) {
			if (data != null && data is ShopCategoryEnum) {
				defaultCategory = (ShopCategoryEnum)data;
			}
		}

		private void InitializeShopButton() {
			
			if (shouldDisplayOfferWall) {
				shopButtons.Add(InitializeOfferWallShopButton());
			}
			// Promo banner names are passed when a promo is assigned, otherwise an empty array.
			List<ShopPack> shopPacks = Shop.Instance.GetShopPacks(this.shopPromo ? this.shopPromo.bannerNames : new string[0]);

			for (int i = 0, l = shopPacks.Count; i < l; i++) {
				ShopPack shopPack = shopPacks[i];
				
				GameObject shopObjectButton = Instantiate(shopButtonPrefab);
				shopObjectButton.transform.SetParent(shopListContent, false);
				shopObjectButton.name = shopButtonPrefab.name + "_" + shopPack.identificationtName;
				
				ShopButton shopButton = shopObjectButton.GetComponent<ShopButton>();
				// The button gets its own ShopPack built from the listed one, not the list entry
				// itself.
				shopButton.shopPack = new ShopPack(shopPack);
				shopButton.shopView = this;
				shopButton.Refresh();
				
				shopButton.GetComponent<Button>().onClick.AddListener(shopButton.ConfirmPurchaseUI);
				
				shopButtons.Add(shopButton);
			}
		}
		
		private void InitializeCategoryButton() {
			
			if(Shop.shopCategoryDatabase != null) {
				for(int i = 0, l = Shop.shopCategoryDatabase.Count; i < l; i++) {
					ShopCategory shopCategory = Shop.shopCategoryDatabase[i];
					
					if(shopCategory.isActive) {
						bool isEmpty = true;
						
						// A category counts as empty unless some card has it, the offer-wall card
						// included; for example, an active Bundle category gets a tab from the
						// offer-wall card alone even with no bundle packs.
						for(int j = 0, k = shopButtons.Count; j < k; j++) {
							if(shopButtons[j].shopPack.shopCategory == shopCategory.shopCategory) {
								isEmpty = false;
								break;
							}
						}
						
						if(!isEmpty) {
							GameObject categoryObjectButton = Instantiate(categoryButtonPrefab);
							categoryObjectButton.transform.SetParent(categoryListContent, false);
							
							CategoryButton categoryButton = categoryObjectButton.GetComponent<CategoryButton>();
							categoryButton.shopCategory = new ShopCategory(shopCategory);
							categoryButton.shopView = this;
							categoryButton.Refresh(false);
							
							categoryButtons.Add(categoryButton);
						}
					}
				}
				
				// With no default category the first created tab is selected; with a default,
				// Start calls Filter itself instead.
				if(categoryButtons.Count > 0 && defaultCategory == ShopCategoryEnum.None) {
					categoryButtons[0].SelectCategory();
				}
			}
		}

		public void Filter(ShopCategoryEnum shopCategory) {
			// Example: calling Filter(Bundle) after Bundle was already applied leaves filterChange
			// false and returns, so the refresh and analytics events are not sent twice.
			if (selectedShopCategory != shopCategory) {
				this.filterChange = true;
			}
			this.selectedShopCategory = shopCategory;	
			if (!this.filterChange) {
				return;
			}
			filterChange = false;

			// Only tabs whose category matches are refreshed as selected; all others are refreshed
			// as unselected.
			for(int i = 0, l = categoryButtons.Count; i < l; i++) {
				CategoryButton categoryButton = categoryButtons[i];
				
				if(categoryButton.shopCategory.shopCategory == shopCategory) {
					categoryButton.Refresh(true);
				} else {
					categoryButton.Refresh(false);
				}
			}
			
			// Cards from other categories are deactivated rather than destroyed, so switching tabs
			// only toggles existing objects.
			for(int i = 0, l = shopButtons.Count; i < l; i++) {
				ShopButton shopButton = shopButtons[i];
				
				if(shopButton.shopPack.shopCategory == shopCategory) {
					shopButton.gameObject.SetActive(true);
				} else {
					shopButton.gameObject.SetActive(false);
				}
			}

			if (shopPromo) {
				this.shopPromo.RefreshPromotionPanel(shopCategory);
			}

			string eventName = AnalyticsConstants.CheckStoreEventName;
			
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("storeTab", selectedShopCategory.ToString());
			
			Evrivik.RCTM.Analytic.AnalyticsWrapper.SendEvent(eventName, dictionary);

			Evrivik.RCTM.Analytic.AnalyticsWrapper.SendTapjoyEvent("CheckStore","StoreTab",selectedShopCategory.ToString());
		}

		public void CloseUi() {

			// HasPurchasedItem is reset in TransitionIn, so the exit hook runs only when nothing
			// was bought during this opening of the shop.
			if (!Shop.Instance.HasPurchasedItem) {
				RewardVideosManager.Instance.ShowStoreExitHook();
			} 
			Shop.Instance.CloseShopUi();
		}

		public override void TransitionIn (ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = CloseUi;

			Shop.Instance.HasPurchasedItem = false;
			Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.MenuOpen);
			base.TransitionIn (onInComplete);
			// Runs on the shared coroutine runner, not on this component.
			Copper.Utils.CoroutineRunner.RunCoroutine(CheckInternetConnection());
		}

		public override void TransitionOut (ViewTransitionComplete onOutComplete)
		{
			Evrivik.RCTM.MemoryManagement.MemoryCleaner.CleanMemory ();
			Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX (Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.MenuClose);
			base.TransitionOut (onOutComplete);
		}

		/// <summary>
		/// Polls checkingDone once per second, reusing one WaitForSeconds instance; with no
		/// connection the game is closed with a localized error, otherwise memory is cleaned.
		/// </summary>
		private IEnumerator CheckInternetConnection()
		{
			ConnectionManager.StartCheckForInternetConnection(string.Empty);
			WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1f);
			
			while (!ConnectionManager.checkingDone) 
			{
				yield return waitForSecondsInstance;
			}
			if (!ConnectionManager.hasInternetConnection) 
			{
				ParkManager.currentParkManager.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("error_no_internet_connection"), "ShopView:CheckInternetConnection");
			}
			else
			{
				Evrivik.RCTM.MemoryManagement.MemoryCleaner.CleanMemory();
			}
		}

		private ShopButton InitializeOfferWallShopButton() {
			// The offer-wall card has zero prices and amounts, no currency and the Bundle
			// category, so Filter shows it only on the Bundle tab.
			ShopPack tapJoyShopPack = new ShopPack{identificationtName = "Offer_Wall"	,
            isActive = true												,
            seasonal = string.Empty													,
            displayName = "tapjoy__card__title"										,
            shopCategory = Evrivik.RCTM.GeneratedEnums.ShopCategoryEnum.Bundle		,
            displayedImage = "Shop/Tickets/ticket01"							,
            badge = string.Empty														,
            sticker = string.Empty		                                            ,



            stickerColor = "#5097FFFF"									        ,
            priceType = CurrencyTypeEnum.None                                   ,

            pastPrice = 0f                                                      ,
            price = 0f                                                          ,

            pastArticleAmountCoins = 0                                          ,
            articleAmountCoins = 0                                              ,

            pastArticleAmountTickets = 0                                        ,
            articleAmountTickets = 0                                            ,

            articlePack = string.Empty                                                };

			GameObject shopObjectButton = Instantiate(shopButtonPrefab);
			shopObjectButton.transform.SetParent(shopListContent, false);
			shopObjectButton.name = shopButtonPrefab.name + "_" + tapJoyShopPack.identificationtName;
			
			ShopButton shopButton = shopObjectButton.GetComponent<ShopButton>();
			shopButton.shopPack = new ShopPack(tapJoyShopPack);
			shopButton.shopView = this;
			shopButton.Refresh();
			
			// Same Button as for the regular packs; only the listener differs: the offer wall instead
			// of the purchase confirmation.
			shopObjectButton.GetComponent<Button>().onClick.AddListener(shopButton.OpenOfferWallUI);

			return shopButton;
		}
	}
}
