using System;
using System.Collections;
using Copper.Utils;
using UnityEngine;

/// <summary>
/// Rewarded videos and the offer wall. No ad network is built in: a video plays nothing and
/// reports itself watched on the next frame; the offer wall and the placement hooks are logged.
/// </summary>
public class RewardVideosManager
{
    private static RewardVideosManager instance;

    public static RewardVideosManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RewardVideosManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Called when the daily reward video has been watched; true when it came from Unity Ads.
    /// </summary>
    public Action<bool> OnDailyVideoCompletedEvent;

    private bool isInitialized;

    public void Initialize()
    {
        isInitialized = true;
        Debug.Log("RewardVideosManager: initialized");
    }

    public bool CanPlayVideos()
    {
        return isInitialized;
    }

    public void ShowRewardVideo()
    {
        Debug.Log("RewardVideosManager: showing a reward video");
        CoroutineRunner.RunCoroutine(ReportVideoWatched());
    }

    public void ShowOfferWall()
    {
        Debug.Log("RewardVideosManager: showing the offer wall");
    }

    public void ShowInAppPurchaseCancelHook()
    {
        Debug.Log("RewardVideosManager: in-app purchase cancel placement");
    }

    public void ShowStoreExitHook()
    {
        Debug.Log("RewardVideosManager: store exit placement");
    }

    private IEnumerator ReportVideoWatched()
    {
        yield return null;
        Debug.Log("RewardVideosManager: reward video watched");
        if (OnDailyVideoCompletedEvent != null)
        {
            OnDailyVideoCompletedEvent(true);
        }
    }
}
