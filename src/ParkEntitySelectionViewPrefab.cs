using System.Reflection;
using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// What the build menu's prefab holds, which is not written, beyond its fields' blank objects: one
/// main filter button for each filter of the BuildMenuFilter table. Its collection button is a prefab of
/// its own, not part of the scene: its blank object is kept inactive, so that no search of the
/// scene finds it; the menu hides its copies itself.
/// </summary>
public static class ParkEntitySelectionViewPrefab
{
	private static readonly string[] MainFilters = { "Rides", "Coaster", "Food", "Shops", "Utilities", "Decorations" };

	public static void Build(BaseView view)
	{
		((Component)Field("collectionButton").GetValue(view)).gameObject.SetActive(false);
		ParkEntityDataFilterButton[] buttons = new ParkEntityDataFilterButton[MainFilters.Length];
		for (int i = 0; i < MainFilters.Length; i++)
		{
			GameObject button = new GameObject("peMainFilterButtons_" + MainFilters[i], typeof(RectTransform));
			button.transform.SetParent(view.transform, false);
			buttons[i] = button.AddComponent<ParkEntityDataFilterButton>();
			buttons[i].filter = MainFilters[i];
		}
		Field("peMainFilterButtons").SetValue(view, buttons);
	}

	private static FieldInfo Field(string name)
	{
		return typeof(ParkEntitySelectionView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
	}
}
