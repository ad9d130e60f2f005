namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// View ids under the names the shop button uses: the views it shows at each step of a
    /// purchase. Values from ViewRegistry.
    /// </summary>
    public enum ViewLayers
    {
        DIALOG_3 = ViewRegistry.SHOP_DIALOG,
        PURCHASE_WAIT = ViewRegistry.LOADING,
        PLAYER_RESULT = ViewRegistry.SHOP,
        MAIN_GAME_HUD = ViewRegistry.MAIN_MENU,
        BACKGROUND_2 = ViewRegistry.PARK_VIEW,
    }
}
