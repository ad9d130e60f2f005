namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// What a mission's action applies to.
    /// </summary>
    public enum MissionGoalEnum
    {
        Specific,
        Any,
        Coins,
        Ticket,
        ParkValue,
        PeepSatisfaction,
    }
}
