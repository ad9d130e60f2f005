using System;
using System.Collections.Generic;
using Evrivik.RCTM.Views;

namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// The one table of views. Each view has one id value, whatever name a file gives it
    /// (ViewID, ViewIDS, ViewIDs, ViewEnum, ViewEnums, ManagedView, ViewType, ViewLayers, Views,
    /// Constants.ViewIDs, a VIEW_ID field, or a number written in a file): every one of those names
    /// is declared from the constants below. The table maps each id to the view class it opens,
    /// the name of its object under /ViewCanvas, the layer it goes under, and whether it is kept
    /// when removed. A view whose class is written later is opened once its line is added here.
    /// </summary>
    public static class ViewRegistry
    {
        // The HUD and the park's base views.
        public const int MAIN_HUD = 1;
        // The bottom menu bar, taken away while a full-screen view is open.
        public const int MAIN_MENU = 2;
        // The park's own view under the HUD, put back when a full-screen view closes.
        public const int PARK_VIEW = 3;
        public const int BUILD_BUTTON_HUD = 4;
        public const int PARK_EDITOR_HUD = 5;
        public const int TERRAFORM_EDITOR = 11;
        public const int CUSTOMER_EDITOR = 12;
        public const int COASTER_BUILDING = 13;
        public const int NODE_WIDGETS = 14;

        // Full-screen views.
        public const int SHOP = 6;
        public const int SOCIAL = 8;
        public const int FRIEND_PROFILE = 9;
        public const int PARK_ENTITY_SELECTION = 16;
        public const int ACHIEVEMENTS = 22;

        // The loading screen, also the waiting view.
        public const int LOADING = 7;

        // Messages, dialogs and popups.
        public const int MESSAGE_FEEDBACK = 15;
        public const int SPECIAL_INSERT_SELECTION = 17;
        public const int SETTINGS = 19;
        public const int LANGUAGE = 20;
        public const int END_GAME = 21;
        public const int DEV_CELEBRATION = 23;
        public const int SHOP_DIALOG = 24;
        public const int SHOP_DETAILS_DIALOG = 25;
        public const int ADDITIONAL_COST_DIALOG = 26;
        public const int PLAYER_LEVEL_UP_CELEBRATION = 27;
        public const int MASTER_OVERLAY = 28;
        public const int SOCIAL_GIFTS = 29;
        public const int WIFI_CONNECTION_REQUIRED = 30;
        public const int PROFILE_MERGE_OPTIONS = 31;
        public const int PARK_EXPANSION_DIALOG = 32;
        public const int PARK_ENTRANCE_PAID_OPTIONS = 33;
        public const int STAFF_SKILL_DISPLAY = 34;
        public const int STAFF_MANAGEMENT = 35;
        public const int CRUD_GRID_SELECTION = 36;
        public const int CRUD_SINGLE_SELECTION = 37;

        // Views that files name by number.
        public const int GAME_DIALOG = 309993854;
        public const int CARD_DETAILS = -1089172448;
        public const int INFO_PANEL = -1073770026;
        public const int THOUGHT_BUBBLES_DISPLAY = 132109381;
        public const int ANNOUNCEMENT = -1405139796;
        public const int PUSH_NOTIFICATIONS_POPUP = 1438040387;
        public const int RATE_APP_POPUP = -1976750527;
        public const int CONNECT_FACEBOOK_POPUP = -1727290650;

        // The tutorial, over everything.
        public const int TUTORIAL = 18;

        /// <summary>
        /// How one view is made: its class, the name of its object (as an instantiated prefab is
        /// named, with "(Clone)"), its layer under /ViewCanvas, and whether removing it only hides
        /// it so the same object comes back.
        /// </summary>
        public sealed class Entry
        {
            public readonly Type viewType;
            public readonly string objectName;
            public readonly string layer;
            public readonly bool stayAlive;
            /// <summary>
            /// Builds what the view's prefab holds beyond its fields' blank objects, before the view
            /// wakes; null for a prefab that holds nothing more.
            /// </summary>
            public readonly Action<BaseView> buildPrefab;
            /// <summary>
            /// Whether the view covers the views under it (see ViewManager); false for a bar that
            /// sits beside them.
            /// </summary>
            public readonly bool covers;

            public Entry(Type viewType, string prefabName, string layer, bool stayAlive = false, Action<BaseView> buildPrefab = null, bool covers = true)
            {
                this.viewType = viewType;
                objectName = prefabName + "(Clone)";
                this.layer = layer;
                this.stayAlive = stayAlive;
                this.buildPrefab = buildPrefab;
                this.covers = covers;
            }
        }

        // Ids whose classes are written with their jobs; each gets its line in this table then:
        // MAIN_MENU, PARK_VIEW, BUILD_BUTTON_HUD (ParkHUDView.PARK_HUD_VIEW_ID), PARK_EDITOR_HUD,
        // TERRAFORM_EDITOR, COASTER_BUILDING (its object must be named "CoasterBuilderHUDView(Clone)":
        // the tutorial finds it under /ViewCanvas/Main by that name), NODE_WIDGETS, INFO_PANEL
        // (InfoPanelView.INFO_PANEL_VIEW_ID), SPECIAL_INSERT_SELECTION (SpecialInsertSelectionView.VIEW_ID),
        // THOUGHT_BUBBLES_DISPLAY, PLAYER_LEVEL_UP_CELEBRATION, FRIEND_PROFILE, WIFI_CONNECTION_REQUIRED,
        // PROFILE_MERGE_OPTIONS, PUSH_NOTIFICATIONS_POPUP, RATE_APP_POPUP, CONNECT_FACEBOOK_POPUP.
        // The other ids are only ever closed or checked, never opened, and need no class.
        private static readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>()
        {
            { MAIN_HUD,                 new Entry(typeof(MainHUDView),             "MainHUDView",             ViewManager.LAYER_MAIN, true, MainHUDViewPrefab.Build) },
            { BUILD_BUTTON_HUD,         new Entry(typeof(ParkHUDView),             "BuildButtonHUDView",      ViewManager.LAYER_MAIN, covers: false) },
            { PARK_EDITOR_HUD,          new Entry(typeof(ParkEditorView),          "ParkEditorHUDView",       ViewManager.LAYER_MAIN) },
            { TERRAFORM_EDITOR,         new Entry(typeof(Evrivik.RCTM.Views.TerraformingView.TerraformEditorView), "TerraformToolSelectionHUDView", ViewManager.LAYER_MAIN) },
            { INFO_PANEL,               new Entry(typeof(InfoPanelView),           "InfoPanelView",           ViewManager.LAYER_MAIN) },
            { PARK_VIEW,                new Entry(typeof(UIParkEditorView),        "UIParkEditorView",        ViewManager.LAYER_BACKGROUND) },
            { COASTER_BUILDING,         new Entry(typeof(CoasterBuildingView),     "CoasterBuilderHUDView",   ViewManager.LAYER_MAIN) },
            { NODE_WIDGETS,             new Entry(typeof(CoasterNodeEditorView),   "CoasterNodeEditorView",   ViewManager.LAYER_MAIN) },
            { SPECIAL_INSERT_SELECTION, new Entry(typeof(SpecialInsertSelectionView), "SpecialInsertSelectionView", ViewManager.LAYER_MAIN) },
            { PARK_ENTITY_SELECTION,    new Entry(typeof(ParkEntitySelectionView), "ParkEntitySelectionView", ViewManager.LAYER_MAIN, true, ParkEntitySelectionViewPrefab.Build) },
            { SHOP,                     new Entry(typeof(ShopView),                "ShopView",                ViewManager.LAYER_MAIN, false, view => ShopPromoPrefab.AddTo(((ShopView)view).shopPromo)) },
            { SOCIAL,                   new Entry(typeof(SocialView),              "SocialView",              ViewManager.LAYER_MAIN) },
            { ACHIEVEMENTS,             new Entry(typeof(AchievementsView),        "AchievementsView",        ViewManager.LAYER_MAIN) },
            { SETTINGS,                 new Entry(typeof(SettingsView),            "SettingsView",            ViewManager.LAYER_DIALOG) },
            { LANGUAGE,                 new Entry(typeof(LanguageView),            "LanguageView",            ViewManager.LAYER_DIALOG) },
            { CARD_DETAILS,             new Entry(typeof(ParkEntityDataButton),    "ParkEntityInfoView",      ViewManager.LAYER_DIALOG) },
            { SHOP_DIALOG,              new Entry(typeof(ShopDialogView),          "ShopDialogView",          ViewManager.LAYER_DIALOG) },
            { SHOP_DETAILS_DIALOG,      new Entry(typeof(ShopDetailsView),         "ShopDetailsView",         ViewManager.LAYER_DIALOG) },
            { SOCIAL_GIFTS,             new Entry(typeof(SocialGiftView),          "SocialGiftView",          ViewManager.LAYER_DIALOG, false, SocialGiftViewPrefab.Build) },
            { ANNOUNCEMENT,             new Entry(typeof(AnnouncementView),        "AnnouncementView",        ViewManager.LAYER_DIALOG) },
            { GAME_DIALOG,              new Entry(typeof(GameDialogView),          "GameDialogView",          ViewManager.LAYER_DIALOG2) },
            { TUTORIAL,                 new Entry(typeof(TutorialView),            "TutorialView",            ViewManager.LAYER_OVERLAY) },
            { MESSAGE_FEEDBACK,         new Entry(typeof(SimpleMessageWindowView), "SimpleMessageWindowView", ViewManager.LAYER_OVERLAY) },
            { MAIN_MENU,                new Entry(typeof(MainMenuView),            "MainMenuView",            ViewManager.LAYER_MAIN, covers: false) },
            { FRIEND_PROFILE,           new Entry(typeof(FriendProfileView),       "FriendProfileView",       ViewManager.LAYER_DIALOG) },
            { PLAYER_LEVEL_UP_CELEBRATION, new Entry(typeof(LevelUpView),          "LevelUpView",             ViewManager.LAYER_DIALOG) },
            { PROFILE_MERGE_OPTIONS,    new Entry(typeof(ProfileMergeOptionsView), "ProfileMergeOptionsView", ViewManager.LAYER_DIALOG) },
            { PUSH_NOTIFICATIONS_POPUP, new Entry(typeof(PushNotificationsPopupView), "PushNotificationsPopupView", ViewManager.LAYER_DIALOG) },
            { RATE_APP_POPUP,           new Entry(typeof(RateAppPopupView),        "RateAppPopupView",        ViewManager.LAYER_DIALOG) },
            { CONNECT_FACEBOOK_POPUP,   new Entry(typeof(ConnectFacebookPopupView), "ConnectFacebookPopupView", ViewManager.LAYER_DIALOG) },
            { WIFI_CONNECTION_REQUIRED, new Entry(typeof(WifiConnectionRequiredView), "WifiConnectionRequiredView", ViewManager.LAYER_OVERLAY) },
            { LOADING,                  new Entry(typeof(LoadingView),             "LoadingView",             ViewManager.LAYER_OVERLAY) },
        };

        /// <summary>
        /// The entry for an id, or null when no class opens it yet.
        /// </summary>
        public static Entry Get(int id)
        {
            Entry entry;
            return entries.TryGetValue(id, out entry) ? entry : null;
        }

        /// <summary>
        /// The id whose view is of the given class, for AddView&lt;T&gt;.
        /// </summary>
        public static bool TryGetId(Type viewType, out int id)
        {
            foreach (KeyValuePair<int, Entry> pair in entries)
            {
                if (pair.Value.viewType == viewType)
                {
                    id = pair.Key;
                    return true;
                }
            }
            id = 0;
            return false;
        }

        /// <summary>
        /// The ids of the views that are kept alive.
        /// </summary>
        public static List<int> StayAliveIds()
        {
            List<int> ids = new List<int>();
            foreach (KeyValuePair<int, Entry> pair in entries)
            {
                if (pair.Value.stayAlive)
                {
                    ids.Add(pair.Key);
                }
            }
            return ids;
        }
    }
}
