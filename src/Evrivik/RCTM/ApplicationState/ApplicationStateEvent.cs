namespace Evrivik.RCTM.ApplicationState
{
    /// <summary>
    /// The application's own life: quitting, under either name.
    /// </summary>
    public enum ApplicationStateEvent
    {
        ApplicationQuit,
        QuitApplication = ApplicationQuit,
    }
}
