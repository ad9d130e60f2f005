namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// What a price is paid in.
    /// </summary>
    public enum CurrencyTypeEnum
    {
        None = 0,
        Coin,
        Ticket,
        Dollar,
    }
}
