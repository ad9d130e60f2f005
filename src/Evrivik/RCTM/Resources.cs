namespace Evrivik.RCTM
{
    /// <summary>
    /// Loads the game's resources for the Evrivik.RCTM code, where this name is the one found
    /// first. It loads them as the engine does.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            return UnityEngine.Resources.Load<T>(path);
        }
    }
}
