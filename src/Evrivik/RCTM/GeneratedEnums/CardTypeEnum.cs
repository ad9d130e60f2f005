namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// What a card builds or changes.
    /// </summary>
    public enum CardTypeEnum
    {
        None = 0,
        BaseSet,
        Blueprint,
        BYO,
        Color,
        FlatRide,
        Prop,
        Resto,
        Shop,
        SpecialInsert,
        Station,
        Train,
        Utilities,
    }
}
