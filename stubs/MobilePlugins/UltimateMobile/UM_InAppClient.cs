// Stand-in for Ultimate Mobile's in-app billing client (UM_InAppPurchaseManager.Client): connection, purchases and their events, answered on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UM_InAppClient
{
    // Google Play billing's "user cancelled" response code, and its success code.
    private const int ResponseUserCancelled = -1005;
    private const int ResponseOk = 0;

    private bool isConnected;
    private readonly HashSet<string> purchasedProducts = new HashSet<string>();

    public event Action<UM_BillingConnectionResult> OnServiceConnected;
    public event Action<UM_PurchaseResult> OnPurchaseFinished;

    public bool IsConnected
    {
        get { return isConnected; }
    }

    /// <summary>
    /// Connect always reports success here, where a real store connection can fail.
    /// </summary>
    public void Connect()
    {
        MobilePluginsRunner.Schedule(() =>
        {
            isConnected = true;
            Debug.Log("UM_InAppPurchaseManager: store connected");

            Action<UM_BillingConnectionResult> handler = OnServiceConnected;
            if (handler != null)
            {
                handler(new UM_BillingConnectionResult(true));
            }
        });
    }

    public void Purchase(string productId)
    {
        // No store dialog is shown. A purchase is paid only if a test mark for the product is
        // taken, one mark per purchase; otherwise it is answered as cancelled.
        bool paid = UM_InAppPurchaseManager.TakePaidMark(productId);
        bool onIOS = Application.platform == RuntimePlatform.IPhonePlayer;
        UM_PurchaseResult result = paid ? MakePaidResult(productId, onIOS) : MakeCancelledResult(productId, onIOS);
        Debug.Log("UM_InAppPurchaseManager: purchase " + productId + (paid ? " paid" : " cancelled"));

        MobilePluginsRunner.Schedule(() =>
        {
            if (paid)
            {
                purchasedProducts.Add(productId);
            }

            Action<UM_PurchaseResult> handler = OnPurchaseFinished;
            if (handler != null)
            {
                handler(result);
            }
        });
    }

    public bool IsProductPurchased(string productId)
    {
        return purchasedProducts.Contains(productId);
    }

    private static UM_PurchaseResult MakeCancelledResult(string productId, bool onIOS)
    {
        UM_PurchaseResult result = new UM_PurchaseResult(false, new UM_InAppProduct(productId));
        if (onIOS)
        {
            result.IOS_PurchaseInfo = new IOSStoreKitResult { TransactionErrorCode = IOSTransactionErrorCode.SKErrorPaymentCanceled };
        }
        else
        {
            result.ResponceCode = ResponseUserCancelled;
        }

        return result;
    }

    private static UM_PurchaseResult MakePaidResult(string productId, bool onIOS)
    {
        string transactionId = Guid.NewGuid().ToString("N");
        UM_PurchaseResult result = new UM_PurchaseResult(true, new UM_InAppProduct(productId));
        result.ResponceCode = ResponseOk;

        if (onIOS)
        {
            string receipt = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                "{\"product-id\":\"" + productId + "\",\"transaction-id\":\"" + transactionId + "\"}"));
            result.IOS_PurchaseInfo = new IOSStoreKitResult { Receipt = receipt, TransactionIdentifier = transactionId };
            UM_InAppPurchaseManager.RecordPaidReceipt(receipt);
        }
        else
        {
            string purchaseJson = "{\"orderId\":\"" + transactionId + "\",\"productId\":\"" + productId
                + "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                + ",\"purchaseToken\":\"" + Guid.NewGuid().ToString("N") + "\"}";
            // Signature holds the transaction id, not a signature that Google Play makes over
            // OriginalJson.
            result.Google_PurchaseInfo = new GooglePurchaseTemplate { OriginalJson = purchaseJson, Signature = transactionId };
            UM_InAppPurchaseManager.RecordPaidReceipt(purchaseJson);
        }

        return result;
    }
}
