/*
 * Keeps the player's soft, hard and heart currency balances in one lazily created shared instance.
 * Every change is saved through SaveData and reported as mission, achievement, wallet or tutorial
 * events. Load must run before any change: it seeds soft and hard balances from the ParkDatabase
 * starting values, then lets LoadWallet overwrite all three from saved data when any exists and
 * set isLoaded, without which SaveWallet closes the game. When the soft or hard check finds a
 * shortfall, GotoShop can show a localized dialog whose buttons lead to GotoShopView or
 * ClosePopupShopView, and both record the answer in analytics.
 */
using System.Collections;

using UnityEngine;

using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.L10N;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Views;
using System.Collections.Generic;

using Copper.Utils;


namespace Evrivik.RCTM.Player
{
	public class Wallet
	{
		/// <summary>
		/// Read and created by Instance and cleared by Dispose, so the next access after Dispose
		/// builds a new wallet that has not been loaded.
		/// </summary>
		static Wallet instance;

		protected int softCurrency;
		protected int hardCurrency;
		/// <summary>
		/// InitializeSpecific gives this no starting value, so it stays zero unless save data sets
		/// it.
		/// </summary>
		protected int heartCurrency;

		/// <summary>
		/// Set at the start of LoadWallet even when no save data exists; SaveWallet refuses to save
		/// while it is false.
		/// </summary>
		public bool isLoaded;

		#region constructors
		/// <summary>
		/// Private, so the only way to get a wallet is through Instance.
		/// </summary>
		Wallet ( )
		{ }
		/// <summary>
		/// Order matters: defaults are written first and LoadWallet then replaces them with saved
		/// values. Calling Load again resets to defaults and reloads the save.
		/// </summary>
		public void Load ( ) 
		{ 
			InitializeSpecific ( ); 
			
			LoadWallet ( ); 
		}
		
		public static Wallet Instance
		{
			get
			{
				// The new wallet is not loaded here; callers must still call Load before changing
				// balances.
				if (instance == null) {
					instance = new Wallet();
				}
				return instance;
			}
		}
		#endregion
		
		#region local methods
		protected void InitializeSpecific ( ) 
		{
			softCurrency	= ParkDatabase.startingSoftCurrency;
			hardCurrency  	= ParkDatabase.startingHardCurrency; 
		}
		
		#region soft currency
		public int SoftCurrency { get { return softCurrency; } }
		public int HardCurrency { get { return hardCurrency; } }
		public int HeartCurrency { get { return heartCurrency; } }
		
		#region wallet interface
		/// <summary>
		/// On a shortfall nothing changes and false is returned, and the shop prompt may appear
		/// because HasEnoughSoftCurrency is called with withShop left true. On success the balance
		/// is saved before the spend events go out.
		/// </summary>
		public bool ConsumeSoftCurrency ( int amount )
		{
			if (HasEnoughSoftCurrency (amount)) {
				softCurrency -= amount;
				SaveWallet ( );

				EventSystem.Dispatch<MissionEnum> ( MissionEnum.Mission, new MissionActionGoal ( MissionActionEnum.Spend, MissionGoalEnum.Coins, amount ) );
				EventSystem.Dispatch<AchievementEvents> ( AchievementEvents.AchievementGoal, new object[] { AchievementGoalEnum.SpendCoins, amount });

				return true;
			} else
				return false;
		}
		
		/// <summary>
		/// Adds without any check on amount, saves, then reports a Gather of coins to missions and
		/// achievements.
		/// </summary>
		public void AddSoftCurrency ( int amount )
		{
			softCurrency += amount;
			SaveWallet ( );

			EventSystem.Dispatch<MissionEnum> ( MissionEnum.Mission, new MissionActionGoal ( MissionActionEnum.Gather, MissionGoalEnum.Coins, amount ) );
			EventSystem.Dispatch<AchievementEvents> ( AchievementEvents.AchievementGoal, new object[] { AchievementGoalEnum.GatherCoins, amount } );
		}

		/// <summary>
		/// Example: amount 150 with softCurrency 100 logs the message, asks for the Coins shop
		/// prompt when withShop is true, and returns false; an amount of exactly 100 returns true.
		/// </summary>
		public bool HasEnoughSoftCurrency ( float amount, bool withShop = true )
		{
			if (amount > softCurrency) {
				Debug.Log ("Not Enough Soft Currency");
				if (withShop)
					GotoShop (ShopCategoryEnum.Coins);
			}
			
			// The result is computed the same way whether or not the shop prompt was requested.
			return (amount <= softCurrency);
		}
		#endregion wallet interface
		#endregion soft currency


		#region hard currency interface
		/// <summary>
		/// Like the soft path, but only a mission event is dispatched; no achievement goal is sent
		/// for tickets.
		/// </summary>
		public bool ConsumeHardCurrency ( int amount ) 
		{
			if (HasEnoughHardCurrency (amount)) {
				hardCurrency -= amount; 
				SaveWallet ( );

				EventSystem.Dispatch<MissionEnum> ( MissionEnum.Mission, new MissionActionGoal ( MissionActionEnum.Spend, MissionGoalEnum.Ticket, amount ) );

				return true;
			} else
				return false;			
		}
		
		/// <summary>
		/// Passing triggerTuto false skips the tutorial's ticket check after the balance is saved
		/// and the mission event is sent.
		/// </summary>
		public void AddHardCurrency ( int amount, bool triggerTuto = true ) 
		{ 
			hardCurrency += amount; 
			SaveWallet ( );

			EventSystem.Dispatch<MissionEnum> ( MissionEnum.Mission, new MissionActionGoal ( MissionActionEnum.Gather, MissionGoalEnum.Ticket, amount ) );

			if (triggerTuto)
				TutorialView.CheckOnEnoughTicket ( );
		}
		
		/// <summary>
		/// Same rule as HasEnoughSoftCurrency, but the prompt uses the Tickets category.
		/// </summary>
		public bool HasEnoughHardCurrency ( float amount, bool withShop = true )
		{
			if (amount > hardCurrency) {
				Debug.Log ("Not Enough Hard Currency");
				if (withShop)
					GotoShop (ShopCategoryEnum.Tickets);
			}
			
			return (amount <= hardCurrency);
		}
		#endregion
		
		#region heart currency interface
		/// <summary>
		/// Heart changes send WalletEvents.HeartCurrencyChanged instead of mission or achievement
		/// events.
		/// </summary>
		public bool ConsumeHeartCurrency ( int amount ) 
		{
			if (HasEnoughHeartCurrency (amount)) {
				heartCurrency -= amount;
				SaveWallet ( );
				EventSystem.Dispatch<WalletEvents> ( WalletEvents.HeartCurrencyChanged );
				return true;
			} else
				return false;
		}
		
		/// <summary>
		/// Also sends the tutorial the "HeartReceived" step after the change event.
		/// </summary>
		public void AddHeartCurrency ( int amount ) 
		{ 
			heartCurrency += amount; 
			SaveWallet ( );
			EventSystem.Dispatch<WalletEvents> ( WalletEvents.HeartCurrencyChanged );
			EventSystem.Dispatch<TutorialEvent> ( TutorialEvent.Tutorial, "HeartReceived" );
		}
		
		/// <summary>
		/// Unlike the other two checks, there is no log and no shop prompt.
		/// </summary>
		public bool HasEnoughHeartCurrency ( float amount ) { return (amount <= heartCurrency); }
		#endregion

		/// <summary>
		/// Does nothing while a tutorial sequence is running. fromCollectionCard only changes the
		/// text chosen for CardsPack.
		/// </summary>
		public void GotoShop(ShopCategoryEnum currency, bool fromCollectionCard = false )
		{
			if(!TutorialManager.Instance.IsInSequence)
				CoroutineRunner.RunCoroutine(GotoShopCoroutine(currency, fromCollectionCard));
		}

		/// <summary>
		/// Each handled category builds a GameDialog with message, title and yes button, and passes
		/// the category as data to both button callbacks. Categories other than Coins, Tickets and
		/// CardsPack show nothing, and the coroutine yields once after adding the view.
		/// </summary>
		IEnumerator GotoShopCoroutine(ShopCategoryEnum currency, bool fromCollectionCard = false)
		{  
			Localization localization = Localization.Instance;

			switch (currency) 
			{
			case ShopCategoryEnum.Coins:	
				GameDialog oGameDialogCoin = new GameDialog(string.Format(localization.GetLocalizedString("park_expansion__error__not_enough_money")));
				oGameDialogCoin.viewId = GameDialogView.VIEW_ID;
				oGameDialogCoin.title = localization.GetLocalizedString("park_expansion__error__not_enough_money_title");
				oGameDialogCoin.acceptButtonString = localization.GetLocalizedString("generic__yes");
				oGameDialogCoin.acceptButtonCallback = GotoShopView;
				oGameDialogCoin.acceptButtonCallbackData = currency;
				oGameDialogCoin.closeButtonCallback = ClosePopupShopView;
				oGameDialogCoin.closeButtonCallbackData = currency;
				ViewManager.Instance.AddView (GameDialogView.VIEW_ID, oGameDialogCoin);
				break;
			case ShopCategoryEnum.Tickets:				
				GameDialog oGameDialogTicket = new GameDialog(string.Format(localization.GetLocalizedString("park_expansion__error__not_enough_ticket")));
				oGameDialogTicket.viewId = GameDialogView.VIEW_ID;
				oGameDialogTicket.title = localization.GetLocalizedString("park_expansion__error__not_enough_ticket_title");
				oGameDialogTicket.acceptButtonString = localization.GetLocalizedString("generic__yes");
				oGameDialogTicket.acceptButtonCallback = GotoShopView;
				oGameDialogTicket.acceptButtonCallbackData = currency;
				oGameDialogTicket.closeButtonCallback = ClosePopupShopView;
				oGameDialogTicket.closeButtonCallbackData = currency;
				ViewManager.Instance.AddView (GameDialogView.VIEW_ID, oGameDialogTicket);
				break;
			case ShopCategoryEnum.CardsPack:	
				// Picks the collection-incomplete wording when the prompt comes from a collection
				// card, otherwise the not-enough-card wording.
				if(fromCollectionCard)
				{
					GameDialog oGameDialogCard = new GameDialog(string.Format(localization.GetLocalizedString("park_expansion__error__collection_incomplete")));
					oGameDialogCard.viewId = GameDialogView.VIEW_ID;
					oGameDialogCard.title = localization.GetLocalizedString("park_expansion__error__collection_incomplete_title");
					oGameDialogCard.acceptButtonString = localization.GetLocalizedString("generic__yes");
					oGameDialogCard.acceptButtonCallback = GotoShopView;
					oGameDialogCard.acceptButtonCallbackData = currency;
					oGameDialogCard.closeButtonCallback = ClosePopupShopView;
					oGameDialogCard.closeButtonCallbackData = currency;
					ViewManager.Instance.AddView (GameDialogView.VIEW_ID, oGameDialogCard);
				}
				else
				{
					GameDialog oGameDialogCard = new GameDialog(string.Format(localization.GetLocalizedString("park_expansion__error__not_enough_card")));
					oGameDialogCard.viewId = GameDialogView.VIEW_ID;
					oGameDialogCard.title = localization.GetLocalizedString("park_expansion__error__not_enough_card_title");
					oGameDialogCard.acceptButtonString = localization.GetLocalizedString("generic__yes");
					oGameDialogCard.acceptButtonCallback = GotoShopView;
					oGameDialogCard.acceptButtonCallbackData = currency;
					oGameDialogCard.closeButtonCallback = ClosePopupShopView;
					oGameDialogCard.closeButtonCallbackData = currency;
					ViewManager.Instance.AddView (GameDialogView.VIEW_ID, oGameDialogCard);
				}
				break;
			}
			yield return null;
		}

		#region event callback
		/// <summary>
		/// The data is the category stored by GotoShopCoroutine, unboxed as int and cast back. Any
		/// open ShopView is removed first so OpenShopUi starts on the requested category.
		/// </summary>
		public void GotoShopView(object data)
		{
			if(data != null) {
				if(ViewManager.Instance.IsActiveView ( ShopView.VIEW_ID ))
					ViewManager.Instance.RemoveView ( ShopView.VIEW_ID );

				ShopCategoryEnum currency = (ShopCategoryEnum) ((int)data);
				
				Shop.Instance.OpenShopUi ( currency );

				AnalyticsWrapper.SendEvent( AnalyticsConstants.InsufficientFundsEventName, new Dictionary<string, object>
				               	{{"typeOfMissingFunds", currency.ToString()},
								{"insufficientFundsAnswer", "Yes"}});
				AnalyticsWrapper.SendTapjoyEvent ("InsufficientFunds","TypeOfMissingFunds", currency.ToString());
			}
		}

		/// <summary>
		/// Declining changes no view; it only logs a "No" answer for the same category.
		/// </summary>
		public void ClosePopupShopView(object data)
		{
			if(data != null) {
				ShopCategoryEnum currency = (ShopCategoryEnum) ((int)data);

				AnalyticsWrapper.SendEvent( AnalyticsConstants.InsufficientFundsEventName, new Dictionary<string, object>
				                           {{"typeOfMissingFunds", currency.ToString()},
							{"insufficientFundsAnswer", "No"}});
				AnalyticsWrapper.SendTapjoyEvent ("InsufficientFunds","TypeOfMissingFunds", currency.ToString());
			}
		}
		#endregion

		/// <summary>
		/// Only drops the shared reference; balances are not saved here, and code still holding the
		/// old wallet keeps using it.
		/// </summary>
		public void Dispose ( )
		{
			instance = null;
		}
		
		
		#region wallet save & load
		/// <summary>
		/// Saving before LoadWallet has run closes the game with a localized error, and nothing is
		/// written.
		/// </summary>
		void SaveWallet ()
		{
			if (!isLoaded) {
				ParkManager.currentParkManager.CloseGame (Localization.Instance.GetLocalizedString ("error_save_before_load"), "Wallet:SaveWallet");
				return;
			}

			SaveData<Wallet, WalletSaveData>.CreateSaveDataObject (this).Save ();
		}
		
		/// <summary>
		/// When LoadSaveData returns null, the current balances stay as they are, which after Load
		/// are the starting values.
		/// </summary>
		public void LoadWallet ()
		{
			isLoaded = true;

			WalletSaveData data = SaveData<Wallet, WalletSaveData>.LoadSaveData ();
			
			if (data == null)
				return;
			
			softCurrency 	= data.softCurrency;
			hardCurrency	= data.hardCurrency;
			heartCurrency	= data.heartCurrency;
		}

		/// <summary>
		/// Loads first when needed so that SaveWallet does not close the game. The balance is set
		/// directly, and no mission, achievement or wallet event is sent.
		/// </summary>
		public void DebugChangeSoftCurrencyAmount (int newAmount)
		{
			if (!isLoaded)
				Load ();

			softCurrency = newAmount;
			SaveWallet ();
		}
		public void DebugChangeHardCurrencyAmount (int newAmount)
		{
			if (!isLoaded)
				Load ();
			
			hardCurrency = newAmount;
			SaveWallet ();
		}
		public void DebugChangeHeartCurrencyAmount (int newAmount)
		{
			if (!isLoaded)
				Load ();

			heartCurrency = newAmount;
			SaveWallet ();
		}
		#endregion
		#endregion
		
		
	}
}
