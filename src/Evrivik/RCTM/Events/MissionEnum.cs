namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// A player action that may count towards a mission; the data is a MissionActionGoal.
    /// </summary>
    public enum MissionEnum
    {
        Mission,
    }
}
