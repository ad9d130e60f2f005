namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// A card's rarity. None and Undefined both mean no rarity.
    /// </summary>
    public enum CardRarityEnum
    {
        None = 0,
        Undefined = None,
        Common,
        Rare,
        Epic,
        Legendary,
    }
}
