using System.Reflection;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the HUD prefab holds, which is not written, beyond its fields' blank objects: the mission
/// bubble, the scripts on its daily-reward button (itself the reward's Button) and on its
/// park-value and peeps info bars, and the banners of its promo carousel.
/// </summary>
public static class MainHUDViewPrefab
{
	public static void Build(BaseView view)
	{
		MissionBubblePrefab.AddTo((GameObject)Get(view, "missionGroup"));
		DailyReward dailyReward = ((Component)Get(view, "dailyRewardButton")).gameObject.AddComponent<DailyReward>();
		typeof(DailyReward).GetField("button", BindingFlags.Instance | BindingFlags.NonPublic)
			.SetValue(dailyReward, dailyReward.gameObject.AddComponent<Button>());
		((Component)Get(view, "parkValueInfoBar")).gameObject.AddComponent<ParkValueUIBubble>();
		((Component)Get(view, "peepsInfoBar")).gameObject.AddComponent<NumberPeepsUIBubble>();
		ShopPromoPrefab.AddTo((ShopPromo)Get(view, "shopPromo"));
	}

	private static object Get(BaseView view, string name)
	{
		return typeof(MainHUDView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
	}
}
