using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// View ids under the names the build menu uses: itself, and the two views it takes away while
    /// it is open and puts back when it closes. Values from ViewRegistry.
    /// </summary>
    public enum ViewEnums
    {
        DYNAMIC_ENTITY_SELECTION = ViewRegistry.PARK_ENTITY_SELECTION,
        DYNAMIC_PARK_SETTINGS = ViewRegistry.MAIN_MENU,
        DYNAMIC_COLLECTIONMANAGE = ViewRegistry.BUILD_BUTTON_HUD,
    }
}
