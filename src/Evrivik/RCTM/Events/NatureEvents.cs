namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// The park's clock.
    /// </summary>
    public enum NatureEvents
    {
        CityTimeUpdated,
    }
}
