// Stand-in for Ultimate Mobile's UM_InAppPurchaseManager (store billing): the store connects and knows every product asked for, and answers every purchase unpaid (cancelled) unless a test marked it paid.
using System;
using System.Collections.Generic;

public static class UM_InAppPurchaseManager
{
    private static readonly object sync = new object();
    private static readonly List<string> productsMarkedPaid = new List<string>();
    private static readonly HashSet<string> issuedPaidReceipts = new HashSet<string>();
    private static UM_InAppClient client;

    public static UM_InAppClient Client
    {
        get
        {
            if (client == null)
            {
                client = new UM_InAppClient();
            }

            return client;
        }
    }

    /// <summary>
    /// The product the store lists under this id, or null while the store is not connected.
    /// No price list is kept here, so LocalizedPrice is empty and the game shows its own price.
    /// </summary>
    public static UM_InAppProduct GetProductById(string id)
    {
        if (!Client.IsConnected || string.IsNullOrEmpty(id))
        {
            return null;
        }

        return new UM_InAppProduct(id);
    }

    /// <summary>
    /// For tests only; no game code or setting calls it. The next purchase of this product is paid
    /// instead of cancelled, and its receipt is recorded as issued.
    /// </summary>
    public static void MarkNextPurchasePaid(string productId)
    {
        lock (sync)
        {
            productsMarkedPaid.Add(productId);
        }
    }

    /// <summary>
    /// True only for a receipt this store handed out for a paid purchase.
    /// </summary>
    public static bool IsIssuedPaidReceipt(string receipt)
    {
        if (string.IsNullOrEmpty(receipt))
        {
            return false;
        }

        lock (sync)
        {
            return issuedPaidReceipts.Contains(receipt);
        }
    }

    internal static bool TakePaidMark(string productId)
    {
        lock (sync)
        {
            return productsMarkedPaid.Remove(productId);
        }
    }

    internal static void RecordPaidReceipt(string receipt)
    {
        lock (sync)
        {
            issuedPaidReceipts.Add(receipt);
        }
    }
}
