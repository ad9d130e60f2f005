namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// How a card pack is given.
    /// </summary>
    public enum PackTypeEnum
    {
        Reward,
        Daily,
    }
}
