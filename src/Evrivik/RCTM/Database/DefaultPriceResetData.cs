namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// The EntityDefaultPriceReset table: when set, entity prices saved by an older game version go
    /// back to their defaults on load.
    /// </summary>
    [System.Serializable]
    public class DefaultPriceResetData
    {
        public bool resetDefaultPrice;
    }
}
