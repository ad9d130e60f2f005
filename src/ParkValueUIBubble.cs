/*
 * Fills a park-value breakdown of placed items, card upgrades, park expansions and total as
 * game-currency strings, then hands the press to the base bubble logic.
 */
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

public class ParkValueUIBubble : BasicUIBubble
{
	[SerializeField]
	private Text itemsPlacedValue;

	[SerializeField]
	private Text cardUpgradesValue;

	[SerializeField]
	private Text parkExpansionsValue;

	[SerializeField]
	private Text totalValue;

	public override void UI_BubblePressed()
	{
		// Values are recomputed only for presses made while the bubble is inactive; presses while
		// it is active leave the texts as they were.
		if (!bubble.gameObject.activeSelf)
		{
			itemsPlacedValue.text = Localization.Instance.StringFormatGameCurrency(SimulationManager.Instance.ParkValueFromItemsPlaced);
			cardUpgradesValue.text = Localization.Instance.StringFormatGameCurrency(CardInventory.Instance.UpgradedCardsTotalValue);
			parkExpansionsValue.text = Localization.Instance.StringFormatGameCurrency(ParkManager.currentParkManager.GetParkExpansionsValue());
			float total = SimulationManager.Instance.ParkValue;
			// A total of exactly 1 is shown as 0; any other total is shown unchanged.
			totalValue.text = Localization.Instance.StringFormatGameCurrency((!(total == 1f)) ? total : 0f);
		}
		base.UI_BubblePressed();
	}
}
