/*
 * Gives the tutorial's view names their view ids, each value taken straight from a ViewRegistry
 * constant, so a ViewEnum member cast to int is the registry's id for that view.
 */
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// View ids under the names the tutorial uses; values from ViewRegistry.
    /// </summary>
    public enum ViewEnum
    {
        TutorialView = ViewRegistry.TUTORIAL,
        PopupGeneric = ViewRegistry.GAME_DIALOG,
        MainHUDView = ViewRegistry.MAIN_HUD,
        /// <summary>
        /// PlayerWalletView and PlayerResourceView carry the main menu and build button HUD ids,
        /// not ids of views with their own names.
        /// </summary>
        PlayerWalletView = ViewRegistry.MAIN_MENU,
        PlayerResourceView = ViewRegistry.BUILD_BUTTON_HUD,
        SpecialInsertSelectionView = ViewRegistry.SPECIAL_INSERT_SELECTION,
        ParkEntityInfoView = ViewRegistry.CARD_DETAILS,
        ParkEntitySelectionView = ViewRegistry.PARK_ENTITY_SELECTION,
        InfoPanelView = ViewRegistry.INFO_PANEL,
        ThoughtBubblesDisplayView = ViewRegistry.THOUGHT_BUBBLES_DISPLAY,
        ParkExpansionDialog = ViewRegistry.PARK_EXPANSION_DIALOG,
        ParkEntrancePaidOptionsView = ViewRegistry.PARK_ENTRANCE_PAID_OPTIONS,
        StaffSkillDisplayView = ViewRegistry.STAFF_SKILL_DISPLAY,
        StaffManagementView = ViewRegistry.STAFF_MANAGEMENT,
        CrudGridSelection = ViewRegistry.CRUD_GRID_SELECTION,
        CrudSingleSelectionView = ViewRegistry.CRUD_SINGLE_SELECTION,
    }
}
