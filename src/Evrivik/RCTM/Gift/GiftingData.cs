namespace Evrivik.RCTM.Gift
{
    /// <summary>
    /// The single row of the Gifting table.
    /// </summary>
    [System.Serializable]
    public class GiftingData
    {
        /// <summary>
        /// Hours before the same friend can be sent a gift again.
        /// </summary>
        public float giftTimer;
    }
}
