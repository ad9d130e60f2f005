namespace Evrivik.RCTM.Save
{
    /// <summary>
    /// Whether one land plot is still locked.
    /// </summary>
    [System.Serializable]
    public class ParkExpansionSaveData
    {
        public int parkExpansionID;
        public bool isLocked = true;
    }
}
