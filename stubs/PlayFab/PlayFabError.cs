// Stand-in for PlayFab.PlayFabError: the failure a PlayFab call hands to its error callback.
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        internal string ApiEndpoint;

        internal PlayFabError(PlayFabErrorCode error, string errorMessage)
        {
            Error = error;
            ErrorMessage = errorMessage;
        }

        public string GenerateErrorReport()
        {
            var report = new StringBuilder();
            if (!string.IsNullOrEmpty(ApiEndpoint))
            {
                report.Append(ApiEndpoint).Append(": ");
            }
            report.Append(Error).Append(": ").Append(ErrorMessage);
            if (ErrorDetails != null)
            {
                foreach (var detail in ErrorDetails)
                {
                    foreach (var message in detail.Value)
                    {
                        report.Append('\n').Append(detail.Key).Append(": ").Append(message);
                    }
                }
            }
            return report.ToString();
        }
    }
}
