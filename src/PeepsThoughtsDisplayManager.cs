using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;

/// <summary>
/// What the visitors think about: food, toilets, shopping, rides and decoration. A kind of thought
/// shows only once the player's level reaches the first card that answers it (read from the card
/// database), and the thoughts view closes when tapped.
/// </summary>
public class PeepsThoughtsDisplayManager
{
	public enum ThoughtType
	{
		Food,
		Toilet,
		Shopping,
		Ride,
		Decoration
	}

	private static PeepsThoughtsDisplayManager instance;

	private readonly Dictionary<ThoughtType, int> levelRequirements = new Dictionary<ThoughtType, int>();

	public static PeepsThoughtsDisplayManager Instance
	{
		get { return instance; }
	}

	public static void Initialize()
	{
		if (instance == null)
		{
			instance = new PeepsThoughtsDisplayManager();
		}
	}

	/// <summary>
	/// For each kind of thought, the lowest unlock level among the cards that answer it.
	/// </summary>
	public void LoadLevelRequirementsFromCards()
	{
		levelRequirements.Clear();
		AddRequirements(ThoughtType.Food, CardDatabase.RestoDatabase);
		AddRequirements(ThoughtType.Toilet, CardDatabase.BathroomDatabase);
		AddRequirements(ThoughtType.Shopping, CardDatabase.ShopDatabase);
		AddRequirements(ThoughtType.Ride, CardDatabase.RideDatabase);
		AddRequirements(ThoughtType.Decoration, CardDatabase.PropDatabase);
	}

	private void AddRequirements<T>(ThoughtType thoughtType, List<T> cards) where T : BaseCardData
	{
		if (cards == null)
		{
			return;
		}
		for (int i = 0; i < cards.Count; i++)
		{
			int current;
			if (!levelRequirements.TryGetValue(thoughtType, out current) || cards[i].levelUnlock < current)
			{
				levelRequirements[thoughtType] = cards[i].levelUnlock;
			}
		}
	}

	/// <summary>
	/// Tapping the thoughts view closes it.
	/// </summary>
	public void OnThoughtBubblesViewTapped()
	{
		if (ViewManager.Instance.IsActiveView(ViewRegistry.THOUGHT_BUBBLES_DISPLAY))
		{
			ViewManager.Instance.RemoveView(ViewRegistry.THOUGHT_BUBBLES_DISPLAY);
		}
	}
}
