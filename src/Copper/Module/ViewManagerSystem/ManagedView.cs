namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// View ids by the mode they show; WalkMode is the HUD in its walking layout. Values from
    /// ViewRegistry.
    /// </summary>
    public enum ManagedView
    {
        WalkMode = ViewRegistry.MAIN_HUD,
    }
}
