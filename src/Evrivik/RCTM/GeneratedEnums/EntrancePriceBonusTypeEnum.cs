namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// How the park entrance's ticket price compares with what visitors will pay.
    /// </summary>
    public enum EntrancePriceBonusTypeEnum
    {
    }
}
