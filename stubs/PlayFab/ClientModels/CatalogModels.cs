// Stand-in for the PlayFab.ClientModels catalog, inventory and consume requests, results and items.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class GetCatalogItemsRequest
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog;
    }

    public class CatalogItem
    {
        public string ItemId;
        public CatalogItemContainerInfo Container;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class CatalogItemContainerInfo
    {
        public Dictionary<string, uint> VirtualCurrencyContents;
    }

    public class GetUserInventoryRequest
    {
    }

    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
    }

    /// <summary>
    /// PlayFab's ItemInstance also reports RemainingUses and more; this stub drops them.
    /// </summary>
    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string DisplayName;
        public string Annotation;
    }

    public class ConsumeItemRequest
    {
        public string ItemInstanceId;
        public int ConsumeCount;
    }

    public class ConsumeItemResult
    {
    }
}
