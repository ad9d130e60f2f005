namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// View ids for the loading view (also shown while waiting) and the generic dialog; values
    /// from ViewRegistry.
    /// </summary>
    public enum ViewIDS
    {
        Loading = ViewRegistry.LOADING,
        Dialog = ViewRegistry.GAME_DIALOG,
    }
}
