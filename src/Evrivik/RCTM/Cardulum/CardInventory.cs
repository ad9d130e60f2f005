/*
 * Keeps the player's owned cards in a lazily created singleton that also reacts to UI and park
 * editor events. Load restores the saved cards and then adds one copy of each BYO card not yet
 * owned. Saving is refused until a load has run. A pack opening event opens the pack and then
 * either defers its ceremony to the main HUD or starts it at once. Dispose unregisters the
 * instance and drops the singleton, so the next Instance access builds and registers a fresh one.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.SceneManagement;
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Cardulum {
	public class CardInventory : IEventObserver {
		private List<Card> cards;
		/// <summary>
		/// Running sum of upgrade costs from CardUpgraded events, replaced by the saved value when
		/// a save is loaded.
		/// </summary>
		private int upgradedCardsTotalValue = 0;

		private static CardInventory instance;

		/// <summary>
		/// Built on the first lookup; maps an achievement id to the first prop card naming it.
		/// </summary>
		Dictionary<string, BaseCardData> cardOfAchievementUnlock;

		/// <summary>
		/// Set even when no save exists, so it only records that a load was attempted.
		/// </summary>
		bool isLoaded = false;

		CardInventory () {
			EventSystem.Register(this, typeof(UIEvent), typeof(ParkEditorEvent));
		}

		public List<Card> Cards {
			get {
				return cards;
			}
		}

		public int UpgradedCardsTotalValue {
			get {
				return upgradedCardsTotalValue;
			}
		}

		public static CardInventory Instance {
			get {
				if (instance == null) {
					instance = new CardInventory ();
				}
				return instance;
			}
		}

		public void Load () {
			// LoadCardInventory clears and refills this list, so the list must exist before that
			// call.
			cards = new List<Card>();
			LoadCardInventory();
			// Give the user one of each default (BYO) card from the CardDatabase that is not owned yet
			for(int i = 0, count = CardDatabase.AllCardDatabase.Count; i < count; i++) {
				BaseCardData loopData = CardDatabase.AllCardDatabase[i];
				if(loopData.cardType == CardTypeEnum.BYO) {
					// Runs after loading, so a saved BYO card keeps its stored amount (say 3) and
					// no extra copy is added.
					if(GetOwnedCardById(loopData.identificationName) == null) {
						// This card is not in the owned cards list, give it to the user
						cards.Add(new Card(loopData, 1));
					}
					else {
						continue;
					}
				}
			}
		}

		public void HandleEvent(IComparable gameEvent, object data) {
			if(gameEvent is UIEvent) {
				switch((UIEvent)gameEvent) {
					case UIEvent.BuildButtonPressed: {
						// Null data or true opens the selection list; false does nothing.
						if(data == null || (bool)data == true) {
							ViewManager.Instance.AddView<ParkEntitySelectionView>(ParkEntitySelectionView.SelectionViewUpdateType.ShowSelectionList);
						}
						break;
					}
					case UIEvent.OpenPackPressed: {
						// Data must be an object array holding the pack and then a bool flag.
						CardPack pack = (CardPack)((object[])data)[0];
						pack.OpenPack();
						bool trigger = (bool)((object[])data)[1];
						// True hands the pack to the HUD's static field to start later; false
						// starts the ceremony now.
						if (trigger)
							MainHUDView.triggerOpenPackCeremony = pack;
						else
							StartOpenPackCeremony(pack);
						break;
					}
				}
			} else if (gameEvent is ParkEditorEvent) {
				switch ((ParkEditorEvent)gameEvent) {
					case ParkEditorEvent.CardUpgraded: {
						if(data is Card.CardUpgradedEventCommandStruct) {
						upgradedCardsTotalValue += ((Card.CardUpgradedEventCommandStruct)data).upgradeCost;
					}
						break;
					}
				}
			}
		}

		public void StartOpenPackCeremony(CardPack pack) {
			GameObject[] rootObjs = SceneManager.GetActiveScene().GetRootGameObjects();
			for (int i = 0, rootObjsLength = rootObjs.Length; i < rootObjsLength; i++) {
				var rootObj = rootObjs[i];
				// Matches the root object by exact name; if none matches, no ceremony starts.
				if (rootObj.name == "CardOpeningParent") {
					rootObj.GetComponent<CardOpening>().StartOpenPackCeremony(pack);
					break;
				}
			}
		}

		/// <summary>
		/// null if card with the given identificationName is not owned. (i.e. does not exist in Card Inventory)
		/// </summary>
		/// <returns>The owned card by identifier.</returns>
		/// <param name="identificationName">Identification name.</param>
		public Card GetOwnedCardById(string identificationName) {
			if (cards != null) {
				for (int i = 0, cardsCount = cards.Count; i < cardsCount; i++) {
					Card card = cards[i];
					if (card != null && card.entityData != null && card.entityData.identificationName == identificationName) {
						return card;
					}
				}
			}
			return null;
		}

		public bool IsOwnedCardsOfPack(string packId) {
			// Generates a throwaway pack from the id's definition; any generated card not owned
			// gives false, and a pack with no cards gives true.
			CardPack pack = new CardPack ();
			pack.Generate (CardPack.GetCardPackOfPackId (packId));
			for (int i = 0; i < pack.cards.Count; i++) {
				if (Instance.GetOwnedCardById (pack.cards [i].entityData.identificationName) == null) {
					return false;
				}
			}
			return true;
		}

		public BaseCardData GetCardOfAchievementUnlock (string achievementId) {
			if (cardOfAchievementUnlock == null) {
				cardOfAchievementUnlock = new Dictionary<string, BaseCardData>();
				for(int i = 0, count = CardDatabase.PropDatabase.Count; i < count; i++) {
					PropData loopData = CardDatabase.PropDatabase[i];
					var loopAchievementUnlock = loopData.achievementUnlock;
					// Null or empty ids are skipped; for a repeated id the first prop is kept.
					if (loopAchievementUnlock != null && loopAchievementUnlock != string.Empty &&
					    !cardOfAchievementUnlock.ContainsKey(loopData.achievementUnlock)) {
						cardOfAchievementUnlock.Add(loopData.achievementUnlock, loopData);
					}
				}
			}
			if (cardOfAchievementUnlock.ContainsKey(achievementId)) {
				return cardOfAchievementUnlock[achievementId];
			}
			return null;
		}

		public void SaveCardInventory () {
			if (!isLoaded) {
				// Closes the game instead of saving, so an inventory that was never loaded is not
				// written out.
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "CardInventory:SaveCardInventory");
				return;
			}

			SaveData<CardInventory, CardInventorySaveData>.CreateSaveDataObject(this).Save();
		}

		public void LoadCardInventory() {
			isLoaded = true;

			CardInventorySaveData saveData = SaveData<CardInventory, CardInventorySaveData>.LoadSaveData();
			if (saveData == null) {
				return;
			}

			cards.Clear();
			// The id, amount and level lists are read in parallel by index; cards whose data does
			// not resolve are dropped.
			for (int i = 0, parkIDsCount = saveData.parkIDs.Count; i < parkIDsCount; i++) {
				Card loadCard = new Card(saveData.parkIDs[i], saveData.amounts[i], saveData.levels[i]);
				if (loadCard.entityData != null) {
					cards.Add(loadCard);
				}
			}

			upgradedCardsTotalValue = saveData.upgradedCardsTotalValue;
		}

		public void AddCard(Card cardToAdd)
		{
			// Null is ignored; an id already owned is not merged, so lookups return the earlier
			// entry.
			if (cardToAdd == null)
				return;
			
			cards.Add(cardToAdd);
		}

		public void Dispose()
		{
			EventSystem.Unregister(this, typeof(UIEvent), typeof(ParkEditorEvent));
			// Cards stays null until Load runs on a new instance.
			cards = null;
			instance = null;
		}
	}
}
