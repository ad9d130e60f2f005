namespace Evrivik.RCTM.GameForge
{
    /// <summary>
    /// The graphics quality the game runs at.
    /// </summary>
    public static class GraphicsSettings
    {
        public enum QualitySetting
        {
            Low,
            Normal,
        }

        public static QualitySetting currentQualitySetting = QualitySetting.Normal;
    }
}
