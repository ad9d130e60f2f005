namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// The marketing campaigns' boosts starting, stopping and being shown.
    /// </summary>
    public enum CampaignBoostEvents
    {
        OnMarketingCampaignStateChanged,
        OnCloseMarketingCampaignFeedBack,
        OnTrainStationCampaignStarted,
        OnTrainStationCampaignStopped,
        OnBonusLerpingFinished,
    }
}
