using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// View ids by view name. Several names here are the same view under the names different
    /// files use; each takes its value from ViewRegistry. The alias above lets the files that use
    /// this name without importing Evrivik.RCTM.Views reach it.
    /// </summary>
    public enum ViewID
    {
        MainHUDView = ViewRegistry.MAIN_HUD,
        MAIN_HUD = ViewRegistry.MAIN_HUD,

        MainMenuView = ViewRegistry.MAIN_MENU,
        MainMenu = ViewRegistry.MAIN_MENU,
        MenuHUDView = ViewRegistry.MAIN_MENU,
        PrepareForCeremonyView = ViewRegistry.MAIN_MENU,

        UIParkEditorView = ViewRegistry.PARK_VIEW,
        MenuBackgroundView = ViewRegistry.PARK_VIEW,
        MasterBackLayer = ViewRegistry.PARK_VIEW,

        BuildButtonHUDView = ViewRegistry.BUILD_BUTTON_HUD,
        INFORMATION = ViewRegistry.BUILD_BUTTON_HUD,

        ParkEditorHUDView = ViewRegistry.PARK_EDITOR_HUD,
        TerraformEditorView = ViewRegistry.TERRAFORM_EDITOR,
        CustomerEditorView = ViewRegistry.CUSTOMER_EDITOR,

        CoasterBuildingView = ViewRegistry.COASTER_BUILDING,
        COASTER_BUILDING = ViewRegistry.COASTER_BUILDING,
        NODE_WIDGETS = ViewRegistry.NODE_WIDGETS,

        MessageBannerView = ViewRegistry.MESSAGE_FEEDBACK,
        MESSAGE_FEEDBACK = ViewRegistry.MESSAGE_FEEDBACK,

        InfoPanelView = ViewRegistry.INFO_PANEL,
        ParkEntitySelectionView = ViewRegistry.PARK_ENTITY_SELECTION,

        PurchaseItemsView = ViewRegistry.SHOP,
        HUDView = ViewRegistry.SHOP,

        AchievementsView = ViewRegistry.ACHIEVEMENTS,
        AnnouncementView = ViewRegistry.ANNOUNCEMENT,
        GameDialog = ViewRegistry.GAME_DIALOG,
        LoadingPark = ViewRegistry.LOADING,
        MasterOverlay = ViewRegistry.MASTER_OVERLAY,
        PlayerLevelUpCelebrationView = ViewRegistry.PLAYER_LEVEL_UP_CELEBRATION,
        WifiConnectionRequiredView = ViewRegistry.WIFI_CONNECTION_REQUIRED,
        ProfileMergeOptionsView = ViewRegistry.PROFILE_MERGE_OPTIONS,
    }
}
