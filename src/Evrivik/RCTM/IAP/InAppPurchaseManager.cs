#if IAP_IMPLEMENTED && !UNITY_WEBGL
using System;
using System.Collections.Generic;
using Copper;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Evrivik.RCTM.IAP
{
    public class InAppPurchaseManager
    {
        public Action <bool> OnConnectedToStore;
        public Action <string, bool> OnPurchaseSuccess;

        private ShopView shopView;
        private static InAppPurchaseManager instance;

        private InAppPurchaseManager()
        {
            
        }

        public static InAppPurchaseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InAppPurchaseManager();
                }

                return instance;
            }
        }

        ~InAppPurchaseManager()
        {
            instance = null;
        }

        public void ConnectToStore()
        {
            if (UM_InAppPurchaseManager.Client.IsConnected)
            {
                DispatchConnectedToStore(true);
            }
            else
            {
                UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
                UM_InAppPurchaseManager.Client.Connect();
            }
        }

        public bool IsInitialized()
        {
            return UM_InAppPurchaseManager.Client.IsConnected;
        }

        private void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
        {
            UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;

            DispatchConnectedToStore(result.isSuccess);
        }

        public void PurchaseItem(string productID, ShopView shopView)
        {
            this.shopView = shopView;
            UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFlowFinishedAction;
            UM_InAppPurchaseManager.Client.Purchase(productID);
        }

        public string GetLocalizedPrice(string productID)
        {
            var product = UM_InAppPurchaseManager.GetProductById(productID);
            if (product == null)
            {
                return string.Empty;
            }

            return product.LocalizedPrice;
        }

        private void OnPurchaseFlowFinishedAction(UM_PurchaseResult result)
        {
            UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFlowFinishedAction;

            if (result.isSuccess)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer || 
                    Application.platform == RuntimePlatform.Android)
                {
                    ValidateWithPlayfab(result);
                }
                else
                {
                    DispatchPurchaseSuccess(result.product.id, true);
                }
            }
            else
            {
               if (ViewManager.Instance.IsActiveView(ViewIDS.Loading))
                {
                    ViewManager.Instance.RemoveView(ViewIDS.Loading);
                }

                bool isPurchaseCanceled;
                if (result.IOS_PurchaseInfo != null)
                {
                    isPurchaseCanceled = result.IOS_PurchaseInfo.TransactionErrorCode ==
                                         IOSTransactionErrorCode.SKErrorPaymentCanceled;
                }
                else
                {
                    isPurchaseCanceled = result.ResponceCode.Equals(-1005);
                }
                
                if (isPurchaseCanceled)
                {
                    DispatchPurchaseSuccess(result.product.id, false);
                }
                else
                {
                    var localization = Localization.Instance;
                    var dialog = new GameDialog(Localization.Instance.GetLocalizedString("popup__purchase_canceled__message"));
                    dialog.title = Localization.Instance.GetLocalizedString("popup__purchase_canceled__title");
                    dialog.acceptButtonString = Localization.Instance.GetLocalizedString("popup__purchase_canceled__button");
                    dialog.acceptButtonCallback = UI_RetryCallback;
                    dialog.acceptButtonCallbackData = result;
                    dialog.closeButtonCallback = UI_CloseCallback;
                    dialog.closeButtonCallbackData = result;
                    dialog.closeButtonEnabled = true;
                    ViewManager.Instance.AddView(ViewIDS.Dialog, dialog);

                    shopView.ViewLostFocus();
                }
            }
        }

        public void UI_RetryCallback(object data)
        {
            if (data is UM_PurchaseResult)
            {
                shopView.ViewGainedFocus();
                var purchaseResult = (UM_PurchaseResult) data;
                PurchaseItem(purchaseResult.product.id, shopView);
                
                string eventName = AnalyticsConstants.PurchaseFailEventName;
                var parameters = new Dictionary<string, object>();
                parameters.Add("purchaseFailProductID",purchaseResult.product.id);
                parameters.Add("purchaseRetry", "Yes");
                AnalyticsWrapper.SendEvent(eventName, parameters);
            }
        }

        public void UI_CloseCallback(object data)
        {
            if (data is UM_PurchaseResult)
            {
                shopView.ViewGainedFocus();
                var purchaseResult = (UM_PurchaseResult) data;
                DispatchPurchaseSuccess(purchaseResult.product.id, false);
                
                string eventName = AnalyticsConstants.PurchaseFailEventName;
                var parameters = new Dictionary<string, object>();
                parameters.Add("purchaseFailProductID",purchaseResult.product.id);
                parameters.Add("purchaseRetry", "No");
                AnalyticsWrapper.SendEvent(eventName, parameters);
            }
        }

        public bool IsProductedPurchased(string productID)
        {
            return UM_InAppPurchaseManager.Client.IsProductPurchased(productID);
        }

        private void ValidateWithPlayfab(UM_PurchaseResult purchaseResult)
        {
            CoroutineRunner.RunCoroutine(RunValidateWithPlayfab(purchaseResult));
        }

        private System.Collections.IEnumerator RunValidateWithPlayfab(UM_PurchaseResult purchaseResult)
        {
            ConnectionManager.StartCheckForInternetConnection(string.Empty);

            var delayTimer = new WaitForSeconds(1f);

            while (!ConnectionManager.checkingDone)
            {
                yield return delayTimer;
            }
            
            if (ConnectionManager.hasInternetConnection && SocialPlatformsManager.Instance.IsPlayfabConnected())
            {
                var receipt = Application.platform == RuntimePlatform.IPhonePlayer
                    ? purchaseResult.IOS_PurchaseInfo.Receipt
                    : purchaseResult.Google_PurchaseInfo.OriginalJson;

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    var iosRequest = new ValidateIOSReceiptRequest
                    {
                        ReceiptData = receipt,
                        CurrencyCode = purchaseResult.product.CurrencyCode,
                        PurchasePrice = (int)(purchaseResult.product.ActualPriceValue * 100)
                    };
                    
                    try
                    {
                        PlayFabClientAPI.ValidateIOSReceipt(iosRequest,
                            result =>
                            {
                                DispatchPurchaseSuccess(purchaseResult.product.id, true);
                                
                                // Track transaction in analytics if validated
                                AnalyticsWrapper.SendTransactionEvent(
                                    purchaseResult.product.id,
                                    purchaseResult.product.ActualPriceValue, 
                                    purchaseResult.product.CurrencyCode,
                                    receipt,
                                    null,
                                    purchaseResult.IOS_PurchaseInfo.TransactionIdentifier);

                                // af_purchase
                                Dictionary<string, string> appsFlyerData = new Dictionary<string, string>();
                                appsFlyerData.Add("af_revenue", purchaseResult.product.ActualPriceValue.ToString());
                                appsFlyerData.Add("af_content_id", purchaseResult.product.id);
                                appsFlyerData.Add("af_currency", purchaseResult.product.CurrencyCode);
                                AppsFlyer.trackRichEvent("af_purchase", appsFlyerData);
                            }, 
                            error =>
                            {
                               DispatchPurchaseSuccess(purchaseResult.product.id, false);
                            });
                    }
                    catch (Exception e)
                    {
                       DispatchPurchaseSuccess(purchaseResult.product.id, false);
                    }
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    var androidRequest = new ValidateGooglePlayPurchaseRequest
                    {
                        ReceiptJson = receipt,
                        Signature = purchaseResult.Google_PurchaseInfo.Signature,
                        CurrencyCode = purchaseResult.product.CurrencyCode,
                        PurchasePrice = (uint) (purchaseResult.product.ActualPriceValue * 100)
                    };
                    
                    try
                    {
                        PlayFabClientAPI.ValidateGooglePlayPurchase(androidRequest,
                            result =>
                            {
                                DispatchPurchaseSuccess(purchaseResult.product.id, true);
                                
                                // Track transaction in analytics if validated
                                AnalyticsWrapper.SendTransactionEvent(
                                    purchaseResult.product.id,
                                    purchaseResult.product.ActualPriceValue, 
                                    purchaseResult.product.CurrencyCode,
                                    receipt,
                                    purchaseResult.Google_PurchaseInfo.Signature);

                                // af_purchase 
                                Dictionary<string, string> appsFlyerData = new Dictionary<string, string>();
                                appsFlyerData.Add("af_revenue", purchaseResult.product.ActualPriceValue.ToString());
                                appsFlyerData.Add("af_content_id", purchaseResult.product.id);
                                appsFlyerData.Add("af_currency", purchaseResult.product.CurrencyCode);
                                AppsFlyer.trackRichEvent("af_purchase", appsFlyerData);
                            }, 
                            error =>
                            {
                               DispatchPurchaseSuccess(purchaseResult.product.id, false);
                            });
                    }
                    catch (Exception e)
                    {
                       DispatchPurchaseSuccess(purchaseResult.product.id, false);
                    }
                }
            }
            else
            {
               DispatchPurchaseSuccess(purchaseResult.product.id, false);
            }
        }

        private void DispatchConnectedToStore(bool connected)
        {
            if (OnConnectedToStore != null)
            {
                OnConnectedToStore(connected);
            }
        }

        private void DispatchPurchaseSuccess(string productID, bool success)
        {
            if (OnPurchaseSuccess != null)
            {
                OnPurchaseSuccess(productID, success);
            }
        }
    }
}
#endif
