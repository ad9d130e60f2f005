// Stand-in machinery for the PlayFab server (not SDK API): a failed request, turned into the PlayFabError its caller receives.
using System;

namespace PlayFab.Internal
{
    internal class ServerFailure : Exception
    {
        public readonly PlayFabErrorCode Code;

        public ServerFailure(PlayFabErrorCode code, string message) : base(message)
        {
            Code = code;
        }
    }
}
