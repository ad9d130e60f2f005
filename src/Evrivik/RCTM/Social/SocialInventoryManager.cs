/*
 * Keeps one shared wrapper around PlayFab client calls for social gifting. It caches the catalog,
 * reads the virtual currency that catalog items hold or cost, fetches the player's inventory, asks
 * a cloud script to gift a card pack, and consumes gift items with retries. GetCatalog must
 * succeed before GetItemContent, RetrieveItemContent or GetItemCost, because those three walk the
 * cached list without a null check. Results reach callers through callbacks run from PlayFab's
 * responses, and RetrieveItemContent credits currency into Wallet.
 */
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Gift;
using Evrivik.RCTM.Player;
using PlayFab;
using PlayFab.ClientModels;

namespace Evrivik.RCTM.Social
{
    public class SocialInventoryManager
    {
        private static SocialInventoryManager instance;

        /// <summary>
        /// Created on first access and reused afterwards; the constructor is private, so this is
        /// the only way to obtain an instance.
        /// </summary>
        public static SocialInventoryManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SocialInventoryManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Null until the first successful GetCatalog; after that it is the cache that every lookup
        /// below searches by ItemId.
        /// </summary>
        private List<PlayFab.ClientModels.CatalogItem> catalogItems = null;
        private static Action<PlayFab.ClientModels.ConsumeItemResult> consumeItemResultCallback = null;

        public PlayerGiftingInfo PlayerGiftingInfo = new PlayerGiftingInfo();
        /// <summary>
        /// The constructor replaces this initializer with the instance stored under "Gifting" in
        /// the game database.
        /// </summary>
        public GiftingData giftingData = new GiftingData();

        private SocialInventoryManager()
        {
            giftingData = GameDataManager.GetInstanceFromDatabase<GiftingData>("Gifting");
        }

        ~SocialInventoryManager()
        {

        }

        public void Initialize()
        {
            PlayerGiftingInfo.Load();
        }

        /// <summary>
        /// When the catalog is already cached, calls OnSuccessAction at once and makes no request.
        /// Otherwise it requests catalog version "0.1" and stores result.Catalog before calling
        /// OnSuccessAction. A failed request leaves the cache null, so the next call tries again.
        /// </summary>
        public void GetCatalog(Action OnSuccessAction=null, Action OnFailAction = null)
        {
            if (catalogItems != null)
            {
                if (OnSuccessAction != null)
                {
                    OnSuccessAction();
                }
            }
            else
            {

                PlayFab.ClientModels.GetCatalogItemsRequest request = new PlayFab.ClientModels.GetCatalogItemsRequest { CatalogVersion = "0.1" };

                PlayFabClientAPI.GetCatalogItems(request, (result) =>
                {
                    catalogItems = result.Catalog;
                    if (OnSuccessAction != null)
                    {
                        OnSuccessAction();
                    }
                }, (error) =>
                {
                    if (OnFailAction != null)
                    {
                        OnFailAction();
                    }
                });
            }
        }

        /// <summary>
        /// Returns the first "CO" entry (as SoftCurrency) or "TK" entry (as HardCurrency) met while
        /// enumerating the item's container contents, with its amount in giftAmount. Example:
        /// contents {"TK": 25} give HardCurrency and 25. A missing item, missing contents or no
        /// match give None and 0.
        /// </summary>
        public int GetItemContent(string itemID, out int giftAmount)
        {
            for (int i = 0; i < catalogItems.Count; i++)
            {
                if (catalogItems[i].ItemId == itemID)
                {
                    Dictionary<string, uint> vc = catalogItems[i].Container.VirtualCurrencyContents;

                    if (vc != null)
                    {
                        foreach (KeyValuePair<string, uint> kvp in vc)
                        {
                            if (kvp.Key == "CO")
                            {
                                giftAmount = (int)kvp.Value;
                                return (int)GiftType.SoftCurrency;
                            }
                            else if (kvp.Key == "TK")
                            {
                                giftAmount = (int)kvp.Value;
                                return (int)GiftType.HardCurrency;
                            }
                        }
                    }
                }
            }

            giftAmount = 0;
            return (int)GiftType.None;
        }

        /// <summary>
        /// Unlike GetItemContent, this does not stop at the first match. It credits every "CO"
        /// entry as soft currency and every "TK" entry as hard currency, and it credits each
        /// catalog entry with this ItemId. Other keys add nothing.
        /// </summary>
        public void RetrieveItemContent(string itemID)
        {
            for (int i = 0; i < catalogItems.Count; i++)
            {
                if (catalogItems[i].ItemId == itemID)
                {
                    Dictionary<string, uint> vc = catalogItems[i].Container.VirtualCurrencyContents;

                    if (vc != null)
                    {
                        foreach (KeyValuePair<string, uint> kvp in vc)
                        {
                            if (kvp.Key == "CO")
                            {
                                Wallet.Instance.AddSoftCurrency((int)kvp.Value);
                            }
                            else if (kvp.Key == "TK")
                            {
                                Wallet.Instance.AddHardCurrency((int)kvp.Value, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the purchase price rather than the contents. It returns true for a "CO" price and
        /// false for a "TK" price, whichever is enumerated first. Example: prices {"TK": 50} give
        /// false and 50. With no match, price stays 1 and the result is true.
        /// </summary>
        public bool GetItemCost(string itemID, out int price)
        {
            price = 1;
            for (int i = 0; i < catalogItems.Count; i++)
            {
                if (catalogItems[i].ItemId == itemID)
                {
                    Dictionary<string, uint> vc = catalogItems[i].VirtualCurrencyPrices;

                    if (vc != null)
                    {
                        foreach (KeyValuePair<string, uint> kvp in vc)
                        {
                            if (kvp.Key == "CO")
                            {
                                price = (int)kvp.Value;
                                return true;
                            }
                            else if (kvp.Key == "TK")
                            {
                                price = (int)kvp.Value;
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Passes result.Inventory straight to OnSuccessAction; nothing is cached, so each call
        /// makes a new request.
        /// </summary>
        public void GetUserInventory(Action<List<ItemInstance>> OnSuccessAction = null, Action OnFailAction = null)
        {
            GetUserInventoryRequest request = new GetUserInventoryRequest();

            PlayFabClientAPI.GetUserInventory(request, (result) =>
            {
                if (OnSuccessAction != null)
                {
                    OnSuccessAction(result.Inventory);
                }

            }, (error) =>
            {
                if (OnFailAction != null)
                {
                    OnFailAction();
                }
            });
        }

        /// <summary>
        /// Runs the "GiftCardPack" cloud script with the target player's id as its parameter; the
        /// script's return value is not read, only success or failure is reported.
        /// </summary>
        public void GiftCardPack(string targetPlayerID, Action onSuccessAction = null, Action onFailAction = null)
        {
            try
            {
                ExecuteCloudScriptRequest request =
                     new ExecuteCloudScriptRequest()
                     {
                         FunctionName = "GiftCardPack",
                         FunctionParameter = new { TargetPlayerId = targetPlayerID },
                         SpecificRevision = 20
                     };

                Action<ExecuteCloudScriptResult> successAction = (result) =>
                {
                    if (onSuccessAction != null)
                    {
                        onSuccessAction();
                    }
                };

                // On failure GiftCardPackError shows the server's message, and onFailAction runs.
                PlayFabClientAPI.ExecuteCloudScript(request, successAction, (error) =>
                {
                    GiftCardPackError(error);
                    if (onFailAction != null)
                    {
                        onFailAction();
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends one "key: value" line per detail value to the error message. Example: message
        /// "Failed" with details {"Target": ["missing", "invalid"]} gives the three lines "Failed",
        /// "Target: missing" and "Target: invalid".
        /// </summary>
        private void GiftCardPackError(PlayFabError error)
        {
            string errorPopupMessage = error.ErrorMessage;
            if (error.ErrorDetails != null)
            {
                foreach (var kv in error.ErrorDetails)
                {
                    foreach (var value in kv.Value)
                    {
                        errorPopupMessage += "\n" + kv.Key + ": " + value;
                    }
                }
            }
            ViewManager.Instance.AddView(GameDialogView.VIEW_ID, new GameDialog(errorPopupMessage));
        }

        /// <summary>
        /// Consumes one unit of the item instance. Each PlayFab error or thrown exception calls
        /// OpenGift again with one retry fewer. Example: 3 allows three attempts, then OnFailAction
        /// runs at 0. A value of 0 or less sends no request and fails at once. Success runs no
        /// callback.
        /// </summary>
        public void OpenGift(string itemInstanceID, int numberOfRetries, Action OnFailAction = null)
        {

            ConsumeItemRequest request = new ConsumeItemRequest()
            {
                ItemInstanceId = itemInstanceID,
                ConsumeCount = 1
            };

            if (numberOfRetries > 0)
            {

                try
                {
                    PlayFabClientAPI.ConsumeItem(request, (result) =>
                    {

                    }, (error) => OpenGift(itemInstanceID, --numberOfRetries, OnFailAction));
                }
                catch (Exception)
                {
                    OpenGift(itemInstanceID, --numberOfRetries, OnFailAction);
                }
            }
            else if (OnFailAction != null)
            {
                OnFailAction();
            }
        }
    }
}
