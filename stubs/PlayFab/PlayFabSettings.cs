// Stand-in for PlayFab.PlayFabSettings: the title settings the game reads (its title id).
namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>
        /// The title the client logs in to. The in-process server keeps one title's state, so the
        /// id only labels requests.
        /// </summary>
        public static string TitleId = "LOCAL";
    }
}
