using System;
using System.Reflection;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the HUD prefab holds on its mission group, which is not written: the Mission component,
/// and the objects its array fields list (the engine would fill them from the prefab; blank
/// placeholders leave arrays empty). The bubble has two tabs: the missions, one row a slot, and
/// the challenge widget. The bubble and the popups start hidden, as in the prefab.
/// </summary>
public static class MissionBubblePrefab
{
	private const int SLOT_COUNT = 3;
	private const int TAB_COUNT = 2;
	private static readonly string[] TabTitles = { "view__mission_hud__title", "view__coaster_challenge__name" };

	public static Mission AddTo(GameObject missionGroup)
	{
		Mission mission = missionGroup.AddComponent<Mission>();
		Transform bubble = ((GameObject)Get(mission, "bubble")).transform;
		Set(mission, "panel", Make<GameObject>("panel", TAB_COUNT, bubble));
		Set(mission, "categoryButton", Make<CategoryButton>("categoryButton", TAB_COUNT, bubble));
		foreach (CategoryButton tab in (CategoryButton[])Get(mission, "categoryButton"))
		{
			tab.redBadgeText.transform.SetParent(tab.redBadge.transform, false);
		}
		Set(mission, "titleLoc", TabTitles);
		GameObject[] panels = (GameObject[])Get(mission, "panel");
		// The HUD's challenge widget is not the coaster builder's: its prefab leaves the builder's
		// views out.
		ChallengeWidget challenge = panels[1].AddComponent<ChallengeWidget>();
		foreach (string builderView in new[] { "coasterBuildingView", "coasterEditEINResultsView" })
		{
			FieldInfo field = typeof(ChallengeWidget).GetField(builderView, BindingFlags.Instance | BindingFlags.NonPublic);
			Component view = field.GetValue(challenge) as Component;
			if (view != null && view.transform.IsChildOf(panels[1].transform))
			{
				UnityEngine.Object.Destroy(view.gameObject);
			}
			field.SetValue(challenge, null);
		}
		// The level the challenge asks for is told on its locked panel.
		Text lvlRequired = (Text)typeof(ChallengeWidget).GetField("lvlRequired", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(challenge);
		lvlRequired.transform.SetParent(((GameObject)typeof(ChallengeWidget).GetField("lockedPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(challenge)).transform, false);
		Set(mission, "spriteByAction", Sprites("spriteByAction", Enum.GetValues(typeof(MissionActionEnum)).Length));
		Set(mission, "spriteByAugmentGoal", Sprites("spriteByAugmentGoal", Enum.GetValues(typeof(MissionGoalEnum)).Length));
		Set(mission, "spritePackIcon", Sprites("spritePackIcon", SLOT_COUNT));
		FillSlotArrays(mission, "mission", panels[0].transform);
		FillSlotArrays(challenge, "required", panels[1].transform);
		// The skip button shows its price on a label inside it.
		GameObject[] recycleRed = (GameObject[])Get(mission, "missionRecycleRed");
		for (int i = 0; i < SLOT_COUNT; i++)
		{
			GameObject label = new GameObject("missionRecyclePrice" + (i + 1));
			label.transform.SetParent(recycleRed[i].transform, false);
			label.AddComponent<Text>();
		}
		// Labels sit inside what shows them: the badge count in the badge, the popup's texts in
		// the popup.
		foreach (string[] pair in new[] { new[] { "badgeText", "badge" }, new[] { "popupText", "popup" }, new[] { "popupBarText", "popup" }, new[] { "popupRewardText", "popup" }, new[] { "popupXpText", "popup" } })
		{
			((Component)Get(mission, pair[0])).transform.SetParent(GameObjectOf(Get(mission, pair[1])).transform, false);
		}
		foreach (string hidden in new[] { "bubble", "popup", "challengePopup", "challengePopupProgress" })
		{
			GameObjectOf(Get(mission, hidden)).SetActive(false);
		}
		return mission;
	}

	/// <summary>
	/// Every array of the component still empty holds one object a slot (the mission rows, the
	/// challenge's required special inserts), each inside that slot's row.
	/// </summary>
	private static void FillSlotArrays(Component owner, string rowName, Transform parent)
	{
		Transform[] rows = new Transform[SLOT_COUNT];
		for (int i = 0; i < SLOT_COUNT; i++)
		{
			rows[i] = new GameObject(rowName + (i + 1)).transform;
			rows[i].SetParent(parent, false);
		}
		foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
		{
			if (field.FieldType.IsArray && ((Array)field.GetValue(owner)).Length == 0)
			{
				Type element = field.FieldType.GetElementType();
				Array objects = Array.CreateInstance(element, SLOT_COUNT);
				for (int i = 0; i < SLOT_COUNT; i++)
				{
					GameObject go = new GameObject(field.Name + (i + 1));
					go.transform.SetParent(rows[i], false);
					objects.SetValue(element == typeof(GameObject) ? (object)go : go.AddComponent(element), i);
				}
				field.SetValue(owner, objects);
			}
		}
	}

	private static T[] Make<T>(string name, int count, Transform parent) where T : class
	{
		T[] objects = new T[count];
		for (int i = 0; i < count; i++)
		{
			GameObject go = new GameObject(name + (i + 1));
			go.transform.SetParent(parent, false);
			objects[i] = typeof(T) == typeof(GameObject) ? go as T : go.AddComponent(typeof(T)) as T;
		}
		return objects;
	}

	private static Sprite[] Sprites(string name, int count)
	{
		Sprite[] sprites = new Sprite[count];
		for (int i = 0; i < count; i++)
		{
			sprites[i] = Sprite.Create(null, new Rect(), Vector2.zero);
			sprites[i].name = name + i;
		}
		return sprites;
	}

	private static GameObject GameObjectOf(object value)
	{
		Component component = value as Component;
		return component != null ? component.gameObject : (GameObject)value;
	}

	private static object Get(Mission mission, string name)
	{
		return typeof(Mission).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(mission);
	}

	private static void Set(Mission mission, string name, object value)
	{
		typeof(Mission).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(mission, value);
	}
}
