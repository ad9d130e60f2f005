namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// A utility building's kind.
    /// </summary>
    public enum UtilityTypeEnum
    {
        None = 0,
    }
}
