namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// A row of the CoasterEINValues table. The table has three rows, for excitement, intensity and
    /// nausea in that order; each gives the points a layout measure adds when it is under, on or
    /// over its average band.
    /// </summary>
    [System.Serializable]
    public class CoasterEINData
    {
        public int underAverageLength;
        public int onAverageLength;
        public int overAverageLength;
        public int underAverageAirTime;
        public int onAverageAirTime;
        public int overAverageAirTime;
        public int underAverageDrop;
        public int onAverageDrop;
        public int overAverageDrop;
        public int underAverageInversion;
        public int onAverageInversion;
        public int overAverageInversion;
        public int underAverageBank;
        public int onAverageBank;
        public int overAverageBank;
        public int underAverageHeight;
        public int onAverageHeight;
        public int overAverageHeight;
        public int underAverageSpeed;
        public int onAverageSpeed;
        public int overAverageSpeed;
        public int underAverageDuration;
        public int onAverageDuration;
        public int overAverageDuration;
    }
}
