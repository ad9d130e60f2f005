namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// The single row of the ParkParameters table.
    /// </summary>
    [System.Serializable]
    public class ParkParameterData
    {
        /// <summary>
        /// Most entities the park may hold.
        /// </summary>
        public int maxNumberOfEntities;

        /// <summary>
        /// Coins and tickets of a new player.
        /// </summary>
        public int startingSoftCurrency;
        public int startingHardCurrency;

        /// <summary>
        /// Width (and depth) of the park in blocks.
        /// </summary>
        public int levelWidth;
    }
}
