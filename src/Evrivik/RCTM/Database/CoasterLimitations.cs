using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// A row of the CoasterLimitations table, one per coaster type: the editor's limits (bank in
    /// degrees, height in blocks), the train's minimum speed, and for each layout measure the
    /// target and the band around it that counts as average (heights in blocks too, as the train
    /// measures them).
    /// </summary>
    [System.Serializable]
    public class CoasterLimitations
    {
        public CoasterTypeEnum coasterType;

        public float maxBank;
        public int maxHeight;
        public float minSpeed;

        public float targetLength;
        public float lengthThreshold;
        public float targetAirTime;
        public float airTimeThreshold;
        public float targetDrop;
        public float dropThreshold;
        public float targetInversion;
        public float inversionThreshold;
        public float targetBank;
        public float bankThreshold;
        public float targetHeight;
        public float heightThreshold;
        public float targetSpeed;
        public float speedThreshold;
        public float targetDuration;
        public float durationThreshold;
    }
}
