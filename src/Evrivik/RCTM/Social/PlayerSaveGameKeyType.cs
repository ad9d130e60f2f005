namespace Evrivik.RCTM.Social
{
    /// <summary>
    /// The facts kept about the cloud save: its checksum and when it was written.
    /// </summary>
    public enum PlayerSaveGameKeyType
    {
        Checksum,
        Timestamp
    }
}
