// Stand-in for the PlayFab title's server (not SDK API): answers each client request from the kept state and the request, for the player whose session made it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using PlayFab.ClientModels;

namespace PlayFab.Internal
{
    internal static class LocalServer
    {
        private const int DefaultLeaderboardSize = 10;
        private const int MaxLeaderboardSize = 100;
        private const int KeptEventsPerPlayer = 100;

        private static string sessionPlayFabId;

        /// <summary>
        /// The player the client is logged in as, or null before the first login.
        /// </summary>
        public static string SessionPlayFabId
        {
            get { return sessionPlayFabId; }
        }

        #region Login

        public static LoginResult LoginWithCustomID(LoginWithCustomIDRequest request)
        {
            if (string.IsNullOrEmpty(request.CustomId))
            {
                throw InvalidParams("CustomId is required.");
            }

            string playFabId = StateStore.Update(state =>
            {
                AccountRecord account = state.Accounts.Values.FirstOrDefault(a => a.CustomId == request.CustomId);
                if (account == null)
                {
                    if (request.CreateAccount != true)
                    {
                        throw new ServerFailure(PlayFabErrorCode.AccountNotFound, "User not found: no account has custom id " + request.CustomId + ".");
                    }
                    account = CreateAccount(state);
                    account.CustomId = request.CustomId;
                }
                account.LastLogin = DateTime.UtcNow;
                return account.PlayFabId;
            });
            return StartSession(playFabId);
        }

        public static LoginResult LoginWithFacebook(LoginWithFacebookRequest request)
        {
            string facebookId;
            string fullName;
            // The token is only compared with the Facebook sign-in running in this process;
            // PlayFab itself checks the token with Facebook.
            if (!IdentityProviders.TryResolveFacebook(request.AccessToken, out facebookId, out fullName))
            {
                throw new ServerFailure(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token.");
            }

            string playFabId = StateStore.Update(state =>
            {
                // No account is ever made here, unlike PlayFab when its CreateAccount is set. The
                // Facebook id must already be linked to an account, or the login fails with
                // AccountNotFound.
                AccountRecord account = FindLinked(state, a => a.FacebookId == facebookId, "Facebook account " + facebookId);
                if (fullName != null)
                {
                    account.FacebookName = fullName;
                }
                account.LastLogin = DateTime.UtcNow;
                return account.PlayFabId;
            });
            return StartSession(playFabId);
        }

        public static LoginResult LoginWithGameCenter(LoginWithGameCenterRequest request)
        {
            if (string.IsNullOrEmpty(request.PlayerId))
            {
                throw InvalidParams("PlayerId is required.");
            }

            string playFabId = StateStore.Update(state =>
            {
                // As with Facebook, an unlinked Game Center id is refused rather than given a new
                // account, which PlayFab would make when asked to.
                AccountRecord account = FindLinked(state, a => a.GameCenterId == request.PlayerId, "Game Center player " + request.PlayerId);
                account.LastLogin = DateTime.UtcNow;
                return account.PlayFabId;
            });
            return StartSession(playFabId);
        }

        public static LoginResult LoginWithGoogleAccount(LoginWithGoogleAccountRequest request)
        {
            string googleId;
            // The token is matched against the Google Play sign-in running in this process, not
            // checked with Google.
            if (!IdentityProviders.TryResolveGoogle(request.AccessToken, out googleId))
            {
                throw new ServerFailure(PlayFabErrorCode.InvalidGoogleToken, "Invalid Google access token.");
            }

            string playFabId = StateStore.Update(state =>
            {
                AccountRecord account = FindLinked(state, a => a.GoogleId == googleId, "Google account " + googleId);
                account.LastLogin = DateTime.UtcNow;
                return account.PlayFabId;
            });
            return StartSession(playFabId);
        }

        private static LoginResult StartSession(string playFabId)
        {
            sessionPlayFabId = playFabId;
            // The result carries only PlayFabId; PlayFab's login result also carries SessionTicket
            // and NewlyCreated.
            return new LoginResult { PlayFabId = playFabId };
        }

        private static AccountRecord FindLinked(ServerState state, Func<AccountRecord, bool> isLinked, string identity)
        {
            AccountRecord account = state.Accounts.Values.FirstOrDefault(isLinked);
            if (account == null)
            {
                throw new ServerFailure(PlayFabErrorCode.AccountNotFound, "User not found: no account is linked to " + identity + ".");
            }
            return account;
        }

        #endregion

        #region Account links

        public static LinkFacebookAccountResult LinkFacebookAccount(string session, LinkFacebookAccountRequest request)
        {
            string facebookId;
            string fullName;
            if (!IdentityProviders.TryResolveFacebook(request.AccessToken, out facebookId, out fullName))
            {
                throw new ServerFailure(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token.");
            }

            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                CheckLinkable(state, account, account.FacebookId, facebookId, a => a.FacebookId, "Facebook");
                if (fullName != null || account.FacebookId != facebookId)
                {
                    account.FacebookName = fullName;
                }
                account.FacebookId = facebookId;
                return new LinkFacebookAccountResult();
            });
        }

        public static LinkGameCenterAccountResult LinkGameCenterAccount(string session, LinkGameCenterAccountRequest request)
        {
            if (string.IsNullOrEmpty(request.GameCenterId))
            {
                throw InvalidParams("GameCenterId is required.");
            }

            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                CheckLinkable(state, account, account.GameCenterId, request.GameCenterId, a => a.GameCenterId, "Game Center");
                account.GameCenterId = request.GameCenterId;
                return new LinkGameCenterAccountResult();
            });
        }

        public static LinkGoogleAccountResult LinkGoogleAccount(string session, LinkGoogleAccountRequest request)
        {
            string googleId;
            if (!IdentityProviders.TryResolveGoogle(request.AccessToken, out googleId))
            {
                throw new ServerFailure(PlayFabErrorCode.InvalidGoogleToken, "Invalid Google access token.");
            }

            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                CheckLinkable(state, account, account.GoogleId, googleId, a => a.GoogleId, "Google");
                account.GoogleId = googleId;
                return new LinkGoogleAccountResult();
            });
        }

        /// <summary>
        /// Linking the identity this account already has succeeds again; an identity that
        /// another account holds, or a second identity of the same kind, is refused.
        /// </summary>
        private static void CheckLinkable(ServerState state, AccountRecord account, string linkedId, string newId, Func<AccountRecord, string> linkOf, string provider)
        {
            if (state.Accounts.Values.Any(other => other != account && linkOf(other) == newId))
            {
                throw new ServerFailure(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This " + provider + " account is already linked to another player.");
            }
            if (!string.IsNullOrEmpty(linkedId) && linkedId != newId)
            {
                throw new ServerFailure(PlayFabErrorCode.AccountAlreadyLinked, "This player is already linked to a different " + provider + " account.");
            }
        }

        public static UnlinkFacebookAccountResult UnlinkFacebookAccount(string session)
        {
            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                CheckLinked(account.FacebookId, "Facebook");
                account.FacebookId = null;
                account.FacebookName = null;
                return new UnlinkFacebookAccountResult();
            });
        }

        public static UnlinkGameCenterAccountResult UnlinkGameCenterAccount(string session)
        {
            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                CheckLinked(account.GameCenterId, "Game Center");
                account.GameCenterId = null;
                return new UnlinkGameCenterAccountResult();
            });
        }

        public static UnlinkGoogleAccountResult UnlinkGoogleAccount(string session)
        {
            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                CheckLinked(account.GoogleId, "Google");
                account.GoogleId = null;
                return new UnlinkGoogleAccountResult();
            });
        }

        private static void CheckLinked(string linkedId, string provider)
        {
            if (string.IsNullOrEmpty(linkedId))
            {
                throw new ServerFailure(PlayFabErrorCode.AccountNotLinked, "This player has no linked " + provider + " account.");
            }
        }

        #endregion

        #region Friends

        /// <summary>
        /// The game adds no friends by hand. Facebook friends are the other players who linked a
        /// Facebook account: every Facebook player of this server knows the others.
        /// </summary>
        public static GetFriendsListResult GetFriendsList(string session, GetFriendsListRequest request)
        {
            return StateStore.Read(state =>
            {
                AccountRecord account = Caller(state, session);
                var friends = new List<FriendInfo>();
                if (request.IncludeFacebookFriends != false && !string.IsNullOrEmpty(account.FacebookId))
                {
                    IEnumerable<AccountRecord> facebookPlayers = state.Accounts.Values
                        .Where(other => other != account && !string.IsNullOrEmpty(other.FacebookId) && other.FacebookId != account.FacebookId)
                        .OrderBy(other => other.Created);
                    foreach (AccountRecord other in facebookPlayers)
                    {
                        friends.Add(new FriendInfo
                        {
                            FriendPlayFabId = other.PlayFabId,
                            FacebookInfo = new UserFacebookInfo
                            {
                                FacebookId = other.FacebookId,
                                FullName = string.IsNullOrEmpty(other.FacebookName) ? other.FacebookId : other.FacebookName
                            }
                        });
                    }
                }
                return new GetFriendsListResult { Friends = friends };
            });
        }

        #endregion

        #region User data

        public static UpdateUserDataResult UpdateUserData(string session, UpdateUserDataRequest request)
        {
            bool hasData = request.Data != null && request.Data.Count > 0;
            bool hasRemovals = request.KeysToRemove != null && request.KeysToRemove.Count > 0;
            if (!hasData && !hasRemovals)
            {
                throw InvalidParams("Data or KeysToRemove is required.");
            }

            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                DateTime now = DateTime.UtcNow;
                if (hasData)
                {
                    bool isPublic = request.Permission == UserDataPermission.Public;
                    foreach (KeyValuePair<string, string> entry in request.Data)
                    {
                        // Only empty keys are refused here; PlayFab also trims keys and refuses
                        // those that begin with '!'.
                        if (string.IsNullOrEmpty(entry.Key))
                        {
                            throw InvalidParams("A user data key is empty.");
                        }
                        if (entry.Value == null)
                        {
                            account.UserData.Remove(entry.Key);
                        }
                        else
                        {
                            account.UserData[entry.Key] = new DataRecord { Value = entry.Value, IsPublic = isPublic, LastUpdated = now };
                        }
                    }
                }
                if (hasRemovals)
                {
                    foreach (string key in request.KeysToRemove)
                    {
                        if (key != null)
                        {
                            account.UserData.Remove(key);
                        }
                    }
                }
                return new UpdateUserDataResult();
            });
        }

        /// <summary>
        /// A player reads all their own data and only the public data of another player; no
        /// keys means every key.
        /// </summary>
        public static GetUserDataResult GetUserData(string session, GetUserDataRequest request)
        {
            return StateStore.Read(state =>
            {
                AccountRecord caller = Caller(state, session);
                AccountRecord target = caller;
                if (!string.IsNullOrEmpty(request.PlayFabId) && request.PlayFabId != caller.PlayFabId)
                {
                    target = Account(state, request.PlayFabId);
                }
                bool own = target == caller;

                var data = new Dictionary<string, UserDataRecord>();
                IEnumerable<string> keys = (request.Keys != null && request.Keys.Count > 0) ? request.Keys : target.UserData.Keys.ToList();
                foreach (string key in keys)
                {
                    DataRecord record;
                    if (key != null && !data.ContainsKey(key) && target.UserData.TryGetValue(key, out record) && (own || record.IsPublic))
                    {
                        data[key] = new UserDataRecord { Value = record.Value };
                    }
                }
                return new GetUserDataResult { Data = data };
            });
        }

        #endregion

        #region Events

        public static WriteEventResponse WritePlayerEvent(string session, WriteClientPlayerEventRequest request)
        {
            if (string.IsNullOrEmpty(request.EventName))
            {
                throw InvalidParams("EventName is required.");
            }

            string body;
            try
            {
                body = request.Body != null ? JsonSerializer.Serialize(request.Body) : null;
            }
            catch (Exception e) when (e is NotSupportedException || e is JsonException || e is InvalidOperationException)
            {
                throw InvalidParams("The event body cannot be written as JSON: " + e.Message);
            }

            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                account.Events.Add(new EventRecord { EventName = request.EventName, Timestamp = DateTime.UtcNow, BodyJson = body });
                // Only the latest 100 events of each player are kept, oldest dropped first;
                // nothing is sent on to PlayStream as PlayFab would.
                if (account.Events.Count > KeptEventsPerPlayer)
                {
                    account.Events.RemoveRange(0, account.Events.Count - KeptEventsPerPlayer);
                }
                return new WriteEventResponse();
            });
        }

        #endregion

        #region Statistics and leaderboards

        public static UpdatePlayerStatisticsResult UpdatePlayerStatistics(string session, UpdatePlayerStatisticsRequest request)
        {
            if (request.Statistics == null || request.Statistics.Count == 0)
            {
                throw InvalidParams("Statistics is required.");
            }

            // Any logged-in client may write statistics here; PlayFab refuses client writes unless
            // the title allows clients to post player statistics.
            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                foreach (StatisticUpdate update in request.Statistics)
                {
                    if (update == null || string.IsNullOrEmpty(update.StatisticName))
                    {
                        throw InvalidParams("A statistic has no name.");
                    }
                    // Each update replaces the player's value (the "last value" aggregation).
                    account.Statistics[update.StatisticName] = update.Value;
                }
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static GetLeaderboardResult GetLeaderboard(string session, GetLeaderboardRequest request)
        {
            int size = LeaderboardSize(request.StatisticName, request.MaxResultsCount);
            return StateStore.Read(state =>
            {
                Caller(state, session);
                List<PlayerLeaderboardEntry> ranking = Ranking(state, request.StatisticName);
                // The board always starts at the top; PlayFab's request takes a StartPosition,
                // which this stub neither has nor uses.
                return new GetLeaderboardResult { Leaderboard = ranking.Take(size).ToList() };
            });
        }

        /// <summary>
        /// The window of the ranking centred on the caller; a caller without a value ranks last
        /// with 0.
        /// </summary>
        public static GetLeaderboardAroundPlayerResult GetLeaderboardAroundPlayer(string session, GetLeaderboardAroundPlayerRequest request)
        {
            int size = LeaderboardSize(request.StatisticName, request.MaxResultsCount);
            return StateStore.Read(state =>
            {
                AccountRecord account = Caller(state, session);
                List<PlayerLeaderboardEntry> ranking = Ranking(state, request.StatisticName);
                int index = ranking.FindIndex(entry => entry.PlayFabId == account.PlayFabId);
                if (index < 0)
                {
                    index = ranking.Count;
                    ranking.Add(new PlayerLeaderboardEntry { PlayFabId = account.PlayFabId, StatValue = 0, Position = index });
                }
                int start = Math.Max(0, Math.Min(index - size / 2, ranking.Count - size));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = ranking.Skip(start).Take(size).ToList() };
            });
        }

        private static int LeaderboardSize(string statisticName, int? maxResultsCount)
        {
            if (string.IsNullOrEmpty(statisticName))
            {
                throw InvalidParams("StatisticName is required.");
            }
            int size = maxResultsCount ?? DefaultLeaderboardSize;
            if (size < 1 || size > MaxLeaderboardSize)
            {
                throw InvalidParams("MaxResultsCount must be between 1 and " + MaxLeaderboardSize + ".");
            }
            return size;
        }

        /// <summary>
        /// Every player with a value, highest first; equal values keep the order of the accounts'
        /// creation.
        /// </summary>
        private static List<PlayerLeaderboardEntry> Ranking(ServerState state, string statisticName)
        {
            var ranking = new List<PlayerLeaderboardEntry>();
            IEnumerable<AccountRecord> ranked = state.Accounts.Values
                .Where(a => a.Statistics.ContainsKey(statisticName))
                .OrderByDescending(a => a.Statistics[statisticName])
                .ThenBy(a => a.Created)
                .ThenBy(a => a.PlayFabId, StringComparer.Ordinal);
            foreach (AccountRecord account in ranked)
            {
                ranking.Add(new PlayerLeaderboardEntry
                {
                    PlayFabId = account.PlayFabId,
                    StatValue = account.Statistics[statisticName],
                    Position = ranking.Count
                });
            }
            return ranking;
        }

        #endregion

        #region Catalog and inventory

        public static GetTitleDataResult GetTitleData(string session, GetTitleDataRequest request)
        {
            return StateStore.Read(state =>
            {
                Caller(state, session);
                var data = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> entry in state.TitleData)
                {
                    if (request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(entry.Key))
                    {
                        data[entry.Key] = entry.Value;
                    }
                }
                return new GetTitleDataResult { Data = data };
            });
        }

        public static GetCatalogItemsResult GetCatalogItems(string session, GetCatalogItemsRequest request)
        {
            return StateStore.Read(state =>
            {
                Caller(state, session);
                string version = string.IsNullOrEmpty(request.CatalogVersion) ? state.PrimaryCatalogVersion : request.CatalogVersion;
                var catalog = new List<CatalogItem>();
                List<CatalogRecord> records;
                if (version != null && state.Catalogs.TryGetValue(version, out records))
                {
                    foreach (CatalogRecord record in records)
                    {
                        catalog.Add(new CatalogItem
                        {
                            ItemId = record.ItemId,
                            Container = record.IsContainer
                                ? new CatalogItemContainerInfo { VirtualCurrencyContents = Copy(record.ContainerVirtualCurrencies) }
                                : null,
                            VirtualCurrencyPrices = Copy(record.VirtualCurrencyPrices)
                        });
                    }
                }
                return new GetCatalogItemsResult { Catalog = catalog };
            });
        }

        public static GetUserInventoryResult GetUserInventory(string session)
        {
            return StateStore.Read(state =>
            {
                AccountRecord account = Caller(state, session);
                var inventory = account.Inventory.Select(item => new ItemInstance
                {
                    ItemId = item.ItemId,
                    ItemInstanceId = item.ItemInstanceId,
                    DisplayName = item.DisplayName,
                    Annotation = item.Annotation
                }).ToList();
                // Virtual currency balances, which PlayFab returns along with the inventory, are
                // neither kept nor returned here.
                return new GetUserInventoryResult { Inventory = inventory };
            });
        }

        public static ConsumeItemResult ConsumeItem(string session, ConsumeItemRequest request)
        {
            if (string.IsNullOrEmpty(request.ItemInstanceId))
            {
                throw InvalidParams("ItemInstanceId is required.");
            }
            if (request.ConsumeCount < 1)
            {
                throw InvalidParams("ConsumeCount must be at least 1.");
            }

            return StateStore.Update(state =>
            {
                AccountRecord account = Caller(state, session);
                InventoryRecord item = account.Inventory.FirstOrDefault(i => i.ItemInstanceId == request.ItemInstanceId);
                if (item == null)
                {
                    throw new ServerFailure(PlayFabErrorCode.ItemNotFound, "The player has no item instance " + request.ItemInstanceId + ".");
                }
                if (item.RemainingUses == null)
                {
                    throw InvalidParams("Item " + item.ItemId + " is not consumable.");
                }
                if (item.RemainingUses.Value < request.ConsumeCount)
                {
                    throw new ServerFailure(PlayFabErrorCode.NoRemainingUses, "Item instance " + item.ItemInstanceId + " has " + item.RemainingUses.Value + " uses left.");
                }
                item.RemainingUses -= request.ConsumeCount;
                if (item.RemainingUses.Value == 0)
                {
                    account.Inventory.Remove(item);
                }
                return new ConsumeItemResult();
            });
        }

        /// <summary>
        /// Puts a new instance of a catalog item in a player's inventory.
        /// </summary>
        public static InventoryRecord GrantItem(ServerState state, AccountRecord account, string itemId, string annotation)
        {
            string version = state.PrimaryCatalogVersion;
            List<CatalogRecord> records;
            CatalogRecord record = null;
            if (version != null && state.Catalogs.TryGetValue(version, out records))
            {
                record = records.FirstOrDefault(r => r.ItemId == itemId);
            }
            if (record == null)
            {
                throw new ServerFailure(PlayFabErrorCode.ItemNotFound, "The catalog has no item " + itemId + ".");
            }

            var item = new InventoryRecord
            {
                ItemInstanceId = NewId(id => state.Accounts.Values.Any(a => a.Inventory.Any(i => i.ItemInstanceId == id))),
                ItemId = record.ItemId,
                CatalogVersion = version,
                DisplayName = record.DisplayName,
                Annotation = annotation,
                PurchaseDate = DateTime.UtcNow,
                RemainingUses = record.UsageCount
            };
            account.Inventory.Add(item);
            return item;
        }

        #endregion

        #region Receipts

        /// <summary>
        /// Accepts only a receipt that the store issued for a paid purchase, once.
        /// </summary>
        public static T ValidateReceipt<T>(string session, string receipt, T result)
        {
            return StateStore.Update(state =>
            {
                Caller(state, session);
                // The receipt is checked only against the receipts the in-process store issued,
                // not with Apple or Google. Price and currency are ignored, and no catalog item is
                // granted, unlike PlayFab, which adds the purchased item to the inventory.
                if (!UM_InAppPurchaseManager.IsIssuedPaidReceipt(receipt))
                {
                    throw new ServerFailure(PlayFabErrorCode.InvalidReceipt, "The store did not issue this receipt for a paid purchase.");
                }
                if (state.UsedReceipts.Contains(receipt))
                {
                    throw new ServerFailure(PlayFabErrorCode.ReceiptAlreadyUsed, "This receipt has already been validated.");
                }
                state.UsedReceipts.Add(receipt);
                return result;
            });
        }

        #endregion

        #region Accounts

        /// <summary>
        /// The logged-in player whose session made the request.
        /// </summary>
        public static AccountRecord Caller(ServerState state, string session)
        {
            AccountRecord account;
            // The session string is the PlayFabId itself, looked up directly among the accounts,
            // where PlayFab issues a separate session ticket.
            if (session == null || !state.Accounts.TryGetValue(session, out account))
            {
                throw new ServerFailure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method.");
            }
            return account;
        }

        public static AccountRecord Account(ServerState state, string playFabId)
        {
            AccountRecord account;
            if (string.IsNullOrEmpty(playFabId) || !state.Accounts.TryGetValue(playFabId, out account))
            {
                throw new ServerFailure(PlayFabErrorCode.AccountNotFound, "User not found: " + playFabId + ".");
            }
            return account;
        }

        private static AccountRecord CreateAccount(ServerState state)
        {
            DateTime now = DateTime.UtcNow;
            var account = new AccountRecord
            {
                PlayFabId = NewId(id => state.Accounts.ContainsKey(id)),
                Created = now,
                LastLogin = now
            };
            state.Accounts[account.PlayFabId] = account;
            return account;
        }

        /// <summary>
        /// A new 16-digit hexadecimal id, like the ids the service hands out.
        /// </summary>
        private static string NewId(Func<string, bool> isTaken)
        {
            string id;
            do
            {
                id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            }
            while (isTaken(id));
            return id;
        }

        public static ServerFailure InvalidParams(string message)
        {
            return new ServerFailure(PlayFabErrorCode.InvalidParams, message);
        }

        private static Dictionary<string, uint> Copy(Dictionary<string, uint> values)
        {
            return values != null ? new Dictionary<string, uint>(values) : null;
        }

        #endregion
    }
}
