using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;

/// <summary>
/// The sign over a land plot for sale. Its bubbles, opened by tapping the plot, show the price
/// and the level it needs; the buy button buys it when it can be bought and paid.
/// </summary>
public class ParkExpansionIconMarker : MonoBehaviour
{
	private const float HEIGHT_ABOVE_GROUND = 20f;

	private ParkExpansion parkExpansion;
	private bool bubblesOpen = false;
	private bool isPurchasable = false;

	public ParkExpansion ParkExpansion
	{
		get { return parkExpansion; }
	}

	/// <summary>
	/// The sign stands over the middle of its plot, and the plot's collider is made to cover the
	/// plot, so that tapping anywhere on it opens the sign's bubbles.
	/// </summary>
	public void Initialize(ParkExpansion parkExpansion)
	{
		this.parkExpansion = parkExpansion;
		transform.position = parkExpansion.GetMiddlePosition() + Vector3.up * HEIGHT_ABOVE_GROUND;
		parkExpansion.SetIconMarkerReference(this);

		ParkExpansionData data = ParkDatabase.GetParkExpansionDataByID(parkExpansion.ParkExpansionID);
		SphereCollider plotCollider = parkExpansion.GetComponent<SphereCollider>();
		if (data != null && plotCollider != null)
		{
			int blocksAcross = Mathf.Min(data.topRightXIndex - data.bottomLeftXIndex, data.topRightYIndex - data.bottomLeftYIndex) + 1;
			plotCollider.radius = blocksAcross * Tile.width / 2f;
		}
		UpdateBubbles();
	}

	/// <summary>
	/// Whether the plot can be bought now (level reached, owned land beside it).
	/// </summary>
	public void UpdateBubbles()
	{
		isPurchasable = parkExpansion != null && parkExpansion.IsPurchasable();
	}

	public void OpenBubbles()
	{
		UpdateBubbles();
		bubblesOpen = true;
	}

	public void CloseBubbles()
	{
		bubblesOpen = false;
	}

	/// <summary>
	/// Buys the plot: it needs the player's level and owned land beside it, and the coins are
	/// taken (the wallet offers the shop when they are short).
	/// </summary>
	public void UI_BuyButtonPressed()
	{
		if (parkExpansion == null || !parkExpansion.IsLocked())
		{
			return;
		}
		UpdateBubbles();
		if (!isPurchasable)
		{
			string key = parkExpansion.IsRequiredLevelToBuy() ? "park_expansion__error__not_adjacent" : "park_expansion__error__level_required";
			ViewManager.Instance.AddView(ViewID.MessageBannerView, Localization.Instance.GetLocalizedString(key));
			return;
		}
		if (!Wallet.Instance.ConsumeSoftCurrency(parkExpansion.CostToPurchase))
		{
			return;
		}
		CloseBubbles();
		parkExpansion.CallBuyEventHandler();
	}

	public void Dispose()
	{
		parkExpansion = null;
		Destroy(gameObject);
	}
}
