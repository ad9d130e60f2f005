namespace Evrivik.RCTM.GameState
{
    /// <summary>
    /// Turns the seasonal decorations off and back on (the coaster editor hides them).
    /// </summary>
    public enum SeasonalEvent
    {
        DisableSeasonal,
        EnableSeasonal,
    }
}
