using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// What the gifts view's prefab holds, which is not written, beyond its fields' blank objects: the
/// scroll list whose content the gift rows are put in.
/// </summary>
public static class SocialGiftViewPrefab
{
	private const string CONTENT_PATH = "HUDElements/AchievementsList/ScrollView/Viewport/Content";

	public static void Build(BaseView view)
	{
		Transform parent = view.transform;
		foreach (string name in CONTENT_PATH.Split('/'))
		{
			Transform child = new GameObject(name, typeof(RectTransform)).transform;
			child.SetParent(parent, false);
			parent = child;
		}
	}
}
