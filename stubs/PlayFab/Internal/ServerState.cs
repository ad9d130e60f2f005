// Stand-in for the PlayFab title's server-side records: accounts, user data, statistics, inventory, catalog and used receipts, as kept in the JSON state file.
using System;
using System.Collections.Generic;

namespace PlayFab.Internal
{
    internal class ServerState
    {
        public Dictionary<string, AccountRecord> Accounts { get; set; } = new Dictionary<string, AccountRecord>();
        public string PrimaryCatalogVersion { get; set; }
        public Dictionary<string, List<CatalogRecord>> Catalogs { get; set; } = new Dictionary<string, List<CatalogRecord>>();
        public List<string> UsedReceipts { get; set; } = new List<string>();
        public Dictionary<string, string> TitleData { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The title's catalog as first set up: the friend pack that players gift one another
        /// through the "GiftCardPack" cloud script, opened once.
        /// </summary>
        public static ServerState CreateNew()
        {
            var state = new ServerState();
            state.PrimaryCatalogVersion = "0.1";
            state.Catalogs[state.PrimaryCatalogVersion] = new List<CatalogRecord>
            {
                new CatalogRecord
                {
                    ItemId = CloudScript.GiftedPackItemId,
                    DisplayName = "Friend Pack",
                    IsContainer = true,
                    ContainerVirtualCurrencies = new Dictionary<string, uint>(),
                    VirtualCurrencyPrices = new Dictionary<string, uint>(),
                    UsageCount = 1
                }
            };
            return state;
        }
    }

    internal class AccountRecord
    {
        public string PlayFabId { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastLogin { get; set; }
        public string CustomId { get; set; }
        public string FacebookId { get; set; }
        public string FacebookName { get; set; }
        public string GoogleId { get; set; }
        public string GameCenterId { get; set; }
        public Dictionary<string, DataRecord> UserData { get; set; } = new Dictionary<string, DataRecord>();
        public Dictionary<string, int> Statistics { get; set; } = new Dictionary<string, int>();
        public List<InventoryRecord> Inventory { get; set; } = new List<InventoryRecord>();
        public List<EventRecord> Events { get; set; } = new List<EventRecord>();
    }

    internal class DataRecord
    {
        public string Value { get; set; }
        public bool IsPublic { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    internal class InventoryRecord
    {
        public string ItemInstanceId { get; set; }
        public string ItemId { get; set; }
        public string CatalogVersion { get; set; }
        public string DisplayName { get; set; }
        public string Annotation { get; set; }
        public DateTime PurchaseDate { get; set; }
        public int? RemainingUses { get; set; }
    }

    internal class EventRecord
    {
        public string EventName { get; set; }
        public DateTime Timestamp { get; set; }
        public string BodyJson { get; set; }
    }

    internal class CatalogRecord
    {
        public string ItemId { get; set; }
        public string DisplayName { get; set; }
        public bool IsContainer { get; set; }
        public Dictionary<string, uint> ContainerVirtualCurrencies { get; set; }
        public Dictionary<string, uint> VirtualCurrencyPrices { get; set; }
        public int? UsageCount { get; set; }
    }
}
