namespace Evrivik.RCTM
{
    /// <summary>
    /// The steps of loading the game.
    /// </summary>
    public enum LoadingEvents
    {
        GameDataChecking,
        SaveGameLoading,
        AccountLoading,
        PreparingPark,
        ShouldShowTips,
    }
}
