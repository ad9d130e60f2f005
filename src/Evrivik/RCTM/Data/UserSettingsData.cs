using System;
using Evrivik.RCTM.Database;

namespace Evrivik.RCTM.Data
{
    /// <summary>
    /// The player's device settings, kept by Settings: the social sign-ins of the last session and
    /// where saves and data tables come from.
    /// </summary>
    [Serializable]
    public class UserSettingsData
    {
        public bool facebookAuthenticated;
        public bool gamingNetworkAuthenticatedLastSession;

        /// <summary>
        /// Keep the saves of this device and never take the cloud save.
        /// </summary>
        public bool useLocalSaves;

        /// <summary>
        /// Read the data tables downloaded from the server when they are newer than the bundled
        /// ones.
        /// </summary>
        public bool useDbFromServer;

        public bool ShouldUseLocalSaves()
        {
            return useLocalSaves;
        }

        public bool ShouldUseDbFromServer()
        {
            return useDbFromServer;
        }

        /// <summary>
        /// Width of the park in blocks (ParkParameters table).
        /// </summary>
        public int GetLevelWidth()
        {
            return ParkDatabase.levelWidth;
        }
    }
}
