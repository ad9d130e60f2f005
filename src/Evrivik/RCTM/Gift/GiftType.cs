namespace Evrivik.RCTM.Gift
{
    /// <summary>
    /// What a gift from the catalog holds: a card pack (None), tickets or coins. The values match
    /// Gifts and the celebration effects (1 tickets, 2 coins).
    /// </summary>
    public enum GiftType
    {
        None = 0,
        HardCurrency = 1,
        SoftCurrency = 2
    }
}
