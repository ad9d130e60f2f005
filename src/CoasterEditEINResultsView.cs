/*
 * Builds its own two panels in Awake and fills them from the coaster brick of the active coaster
 * building view. ShowEINResults writes the three ratings into the results panel, whose button
 * opens a second panel breaking each rating into base card value, insert bonus and layout bonus.
 * Awake must have run before either is called, since it creates the panels and texts they write
 * to.
 */
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;

/// <summary>
/// The ratings of the coaster being built, shown in the builder after a test run: excitement,
/// intensity and nausea, and on demand (more info) where each comes from: the coaster itself, its
/// special inserts and its layout.
/// </summary>
public class CoasterEditEINResultsView : MonoBehaviour
{
	private GameObject results;
	private Text resultsText;
	private GameObject moreInfo;
	private Text moreInfoText;

	private void Awake()
	{
		results = MakeObject(transform, "Results");
		resultsText = MakeObject(results.transform, "ResultsText").AddComponent<Text>();
		Button moreInfoButton = MakeObject(results.transform, "MoreInfoButton").AddComponent<Button>();
		moreInfoButton.onClick.AddListener(UI_OpenEINResultsMoreInfoButton);

		moreInfo = MakeObject(transform, "MoreInfo");
		moreInfoText = MakeObject(moreInfo.transform, "MoreInfoText").AddComponent<Text>();
		Button closeButton = MakeObject(moreInfo.transform, "CloseButton").AddComponent<Button>();
		closeButton.onClick.AddListener(UI_CloseEINResultsMoreInfoButton);

		// Both panels start hidden, so nothing shows until ShowEINResults(true) finds a coaster.
		results.SetActive(false);
		moreInfo.SetActive(false);
	}

	/// <summary>
	/// Shows the ratings of the coaster being built, or hides them.
	/// </summary>
	public void ShowEINResults(bool show)
	{
		CoasterBrick brick = GetCoasterBrick();
		// Hiding the results also closes the breakdown, so it never stays open alone; the same
		// happens when no coaster is being built.
		if (!show || brick == null)
		{
			results.SetActive(false);
			moreInfo.SetActive(false);
			return;
		}
		Localization l = Localization.Instance;
		resultsText.text =
			l.GetLocalizedString("view__stats__name__coaster_result__excitement") + ": " + brick.Excitement + "\n" +
			l.GetLocalizedString("view__stats__name__coaster_result__intensity") + ": " + brick.Intensity + "\n" +
			l.GetLocalizedString("view__stats__name__coaster_result__nausea") + ": " + brick.Nausea;
		results.SetActive(true);
	}

	public void UI_OpenEINResultsMoreInfoButton()
	{
		// The breakdown is rebuilt from the brick's values on each press; nothing opens when no
		// building view is active.
		CoasterBrick brick = GetCoasterBrick();
		if (brick == null)
		{
			return;
		}
		Localization l = Localization.Instance;
		moreInfoText.text =
			Breakdown(l.GetLocalizedString("view__stats__name__coaster_result__excitement"), brick.baseCoasterData.Excitement, brick.ExcitementSpecialInsertBonus, brick.ExcitementLayoutBonus) + "\n" +
			Breakdown(l.GetLocalizedString("view__stats__name__coaster_result__intensity"), brick.baseCoasterData.Intensity, brick.IntensitySpecialInsertBonus, brick.IntensityLayoutBonus) + "\n" +
			Breakdown(l.GetLocalizedString("view__stats__name__coaster_result__nausea"), brick.baseCoasterData.Nausea, brick.NauseaSpecialInsertBonus, brick.NauseaLayoutBonus);
		moreInfo.SetActive(true);
	}

	public void UI_CloseEINResultsMoreInfoButton()
	{
		moreInfo.SetActive(false);
	}

	/// <summary>
	/// One rating as coaster + inserts + layout = total.
	/// </summary>
	private static string Breakdown(string name, int coaster, int inserts, int layout)
	{
		// For example coaster 3, inserts 2 and layout 1 give "name: 3 + 2 + 1 = 6"; the total is
		// summed here, not read from the brick.
		return name + ": " + coaster + " + " + inserts + " + " + layout + " = " + (coaster + inserts + layout);
	}

	private static CoasterBrick GetCoasterBrick()
	{
		CoasterBuildingView view = ViewManager.Instance.GetActiveView<CoasterBuildingView>(CoasterBuildingView.VIEW_ID);
		// Null when the building view is not active or its entity has no construction yet.
		if (view == null || view.entity == null || view.entity.construction == null)
		{
			return null;
		}
		return view.entity.construction.GetBrick<CoasterBrick>();
	}

	private static GameObject MakeObject(Transform parent, string name)
	{
		// The RectTransform lets the object sit under a UI parent; passing false to SetParent
		// keeps its local values instead of its world position.
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go;
	}
}
