namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// The wallet's hearts changed (named HeartCurrencyChanged by the wallet and
    /// HeartCurrencyUpdated by the HUD).
    /// </summary>
    public enum WalletEvents
    {
        HeartCurrencyChanged,
        HeartCurrencyUpdated = HeartCurrencyChanged,
    }
}
