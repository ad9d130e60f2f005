namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// The player action a mission counts.
    /// </summary>
    public enum MissionActionEnum
    {
        Reach,
        Tap,
        Place,
        ConnectPath,
        CollectBuilding,
        Upgrade,
        AcquireCard,
        FixRide,
        OpenPack,
        Spend,
        Gather,
        Expand,
    }
}
