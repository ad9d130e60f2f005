namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// The shop's tabs.
    /// </summary>
    public enum ShopCategoryEnum
    {
        None = 0,
        Coins,
        Tickets,
        CardsPack,
        Bundle,
    }
}
