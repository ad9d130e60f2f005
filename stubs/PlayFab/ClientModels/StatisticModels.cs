// Stand-in for the PlayFab.ClientModels statistics and leaderboard requests, results and entries.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult
    {
    }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    /// <summary>
    /// PlayFab's entry also carries DisplayName, which this stub lacks.
    /// </summary>
    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public int StatValue;
        public int Position;
    }
}
