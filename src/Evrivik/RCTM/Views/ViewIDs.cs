/*
 * Maps the names the HUD and gift view use to ViewRegistry ids; a member is only its registry int,
 * so two names can reach one view.
 */
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// View ids under the names the HUD and the gift view use; values from ViewRegistry.
    /// </summary>
    public enum ViewIDs
    {
        VIEW_ID_MAIN_HUD_VIEW = ViewRegistry.MAIN_HUD,
        /// <summary>
        /// MainHUP_View has the same value as the member above, so either name removes or opens the
        /// same main HUD view.
        /// </summary>
        MainHUP_View = ViewRegistry.MAIN_HUD,
        /// <summary>
        /// VIEW_ID_SHOP_VIEW carries the main menu id, not the SHOP id.
        /// </summary>
        VIEW_ID_SHOP_VIEW = ViewRegistry.MAIN_MENU,
        VIEW_ID_PARK_OBSERVER_VIEW = ViewRegistry.PARK_VIEW,
        VIEW_ID_MAIN_HUD_VIEW_SETTINGS = ViewRegistry.SETTINGS,
        VIEW_ID_GENERIC_MODAL = ViewRegistry.GAME_DIALOG,
        VIEW_ID_FACEBOOK_FRIENDS_PANEL = ViewRegistry.SOCIAL,
        VIEW_ID_ACHIEVEMENT_PANEL = ViewRegistry.ACHIEVEMENTS,
        VIEW_ID_SHOP_DETAILS_DIALOG = ViewRegistry.SHOP_DETAILS_DIALOG,
        VIEW_ID_ADDITIONAL_COST_DIALOG = ViewRegistry.ADDITIONAL_COST_DIALOG,
        VIEW_ID_INFO_PANEL_VIEW = ViewRegistry.INFO_PANEL,
        VIEW_ID_DEV_CELEBRATION_VIEW = ViewRegistry.DEV_CELEBRATION,
        SocialGiftsView = ViewRegistry.SOCIAL_GIFTS,
        AnnouncementHUD = ViewRegistry.ANNOUNCEMENT,
    }
}
