namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// A mission's kind.
    /// </summary>
    public enum MissionTypeEnum
    {
        Tutorial,
    }
}
