namespace Evrivik.RCTM.UI
{
    /// <summary>
    /// Buttons pressed on the HUD, and changes the HUD shows.
    /// </summary>
    public enum UIEvent
    {
        MainHUDUIButtonPressed,
        BuildButtonPressed,
        FinanceButtonPressed,
        DebugButtonPressed,
        ShopButtonPressed,
        MissionsButtonPressed,
        OpenPackPressed,
        OpenPackEnded,
        CurrencyChanged,
        AddXpEvent,
        AddLevelEvent,
        FirstHeartReceived,
        StartNewChallenge,
    }
}
