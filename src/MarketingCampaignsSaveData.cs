using System;
using Evrivik.RCTM.SaveManager;

/// <summary>
/// The saved marketing state: whether the player has ever received a heart.
/// </summary>
[Serializable]
public class MarketingCampaignsSaveData : SaveData<MarketingCampaignsManager, MarketingCampaignsSaveData>
{
	public bool hasReceivedFirstHeart;

	protected override void FillSaveDataObject(MarketingCampaignsManager owner)
	{
		hasReceivedFirstHeart = owner.HasReceivedFirstHeart;
	}
}
