namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// View ids under the names the shop uses; values from ViewRegistry.
    /// </summary>
    public enum Views
    {
        MainHUD = ViewRegistry.MAIN_HUD,
        ToggleTrays = ViewRegistry.MAIN_MENU,
        Actionbar = ViewRegistry.PARK_VIEW,
        Shop = ViewRegistry.SHOP,
    }
}
