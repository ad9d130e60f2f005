using System.Reflection;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the HUD prefab holds, which is not written, beyond its fields' blank objects: the mission
/// bubble, the button and script of its daily-reward button (the script greys that button), the
/// scripts on its park-value and peeps info bars, and the banners of its promo carousel.
/// </summary>
public static class MainHUDViewPrefab
{
	public static void Build(BaseView view)
	{
		MissionBubblePrefab.AddTo((GameObject)Get(view, "missionGroup"));
		((Component)Get(view, "dailyRewardButton")).gameObject.AddComponent<Button>().gameObject.AddComponent<DailyReward>();
		((Component)Get(view, "parkValueInfoBar")).gameObject.AddComponent<ParkValueUIBubble>();
		((Component)Get(view, "peepsInfoBar")).gameObject.AddComponent<NumberPeepsUIBubble>();
		ShopPromoPrefab.AddTo((ShopPromo)Get(view, "shopPromo"));
	}

	private static object Get(BaseView view, string name)
	{
		return typeof(MainHUDView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
	}
}
