using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// View ids under the names the social view uses, passed as bytes; values from ViewRegistry.
    /// </summary>
    public enum ViewType
    {
        MainHUD = ViewRegistry.MAIN_HUD,
        MainMenu = ViewRegistry.MAIN_MENU,
        ParkView = ViewRegistry.PARK_VIEW,
        IAPShop = ViewRegistry.SHOP,
        Loader = ViewRegistry.LOADING,
        SocialView = ViewRegistry.SOCIAL,
        FriendProfile = ViewRegistry.FRIEND_PROFILE,
    }
}
