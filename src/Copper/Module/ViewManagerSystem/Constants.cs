namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// Constants of the view system.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// View ids under the names the settings and shop dialog views use; values from
        /// ViewRegistry.
        /// </summary>
        public enum ViewIDs
        {
            MAIN_HUD_VIEW = ViewRegistry.MAIN_HUD,
            SETTINGS_VIEW = ViewRegistry.SETTINGS,
            LANGUAGE_VIEW = ViewRegistry.LANGUAGE,
            END_GAME_VIEW = ViewRegistry.END_GAME,
            SHOP_DIALOG_VIEW = ViewRegistry.SHOP_DIALOG,
        }
    }
}
