/*
 * Holds, as compile-time string constants, the names under which the game reports its analytics
 * events.
 */
namespace Evrivik.RCTM.Analytic
{
    /// <summary>
    /// The names of the analytics events the game sends.
    /// </summary>
    public static class AnalyticsConstants
    {
        /// <summary>
        /// Each value is its constant's name without EventName, written in lower snake case, and
        /// the constants run in alphabetical order; a new event name fits in by both rules.
        /// </summary>
        public const string BuildingRepairEventName = "building_repair";
        public const string CardLevelUpEventName = "card_level_up";
        public const string CardPackOpeningEventName = "card_pack_opening";
        public const string CheckCreditsEventName = "check_credits";
        public const string CheckHeatmapsEventName = "check_heatmaps";
        public const string CheckHelpEventName = "check_help";
        public const string CheckStoreEventName = "check_store";
        /// <summary>
        /// Being const, these strings are copied into each caller when it is compiled, so a changed
        /// value reaches only the code that is rebuilt.
        /// </summary>
        public const string FacebookConnectedEventName = "facebook_connected";
        public const string GamingCenterConnectedEventName = "gaming_center_connected";
        public const string GiftReceivedEventName = "gift_received";
        public const string GooglePlayConnectedEventName = "google_play_connected";
        public const string InsufficientFundsEventName = "insufficient_funds";
        public const string ParkExpansionEventName = "park_expansion";
        public const string PlayerLevelUpEventName = "player_level_up";
        public const string PurchaseClickEventName = "purchase_click";
        public const string PurchaseFailEventName = "purchase_fail";
        public const string PurchaseLookEventName = "purchase_look";
        public const string SocialFriendsEventName = "social_friends";
        public const string ToggleSeasonEventName = "toggle_season";
        public const string UserAcceptVideoAdEventName = "user_accept_video_ad";
        public const string VideoAdSeenEventName = "video_ad_seen";
    }
}
