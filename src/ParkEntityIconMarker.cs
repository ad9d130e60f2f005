using UnityEngine;

/// <summary>
/// The bubble over an entity or the entrance: coins to collect, a full store, or a breakdown.
/// Pressing it does what a tap on its entity does: collect, or repair.
/// </summary>
public class ParkEntityIconMarker : MonoBehaviour
{
	public enum Marker
	{
		None,
		Collect,
		CollectFull,
		Broken
	}

	private const float HEIGHT_ABOVE_GROUND = 25f;

	private ParkEntity parkEntity;
	private ParkEntrance parkEntrance;
	private Marker currentMarker = Marker.None;

	public void InitializeForParkEntity(ParkEntity parkEntity)
	{
		this.parkEntity = parkEntity;
		Follow(parkEntity.gameObject != null ? parkEntity.gameObject.transform : null);
	}

	public void InitializeForParkEntrance(ParkEntrance parkEntrance)
	{
		this.parkEntrance = parkEntrance;
		Follow(parkEntrance != null ? parkEntrance.transform : null);
	}

	private void Follow(Transform target)
	{
		if (target != null)
		{
			transform.position = target.position + Vector3.up * HEIGHT_ABOVE_GROUND;
		}
	}

	/// <summary>
	/// Shows the marker, or hides the bubble for None.
	/// </summary>
	public void SetMarker(Marker marker)
	{
		currentMarker = marker;
		gameObject.SetActive(marker != Marker.None);
		if (parkEntity != null && parkEntity.gameObject != null)
		{
			Follow(parkEntity.gameObject.transform);
		}
	}

	public void UI_MarkerPressed()
	{
		if (parkEntrance != null)
		{
			if (parkEntrance.IsFilledToCollect())
			{
				parkEntrance.CollectCash();
			}
			return;
		}
		if (parkEntity == null || parkEntity.IsDisposed)
		{
			return;
		}
		if (currentMarker == Marker.Broken)
		{
			BreakableBrick breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
			if (breakableBrick != null)
			{
				breakableBrick.Repair();
			}
		}
		else
		{
			CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
			if (collectableBrick != null)
			{
				collectableBrick.CollectCash();
			}
		}
	}

	public void Dispose()
	{
		parkEntity = null;
		parkEntrance = null;
		Destroy(gameObject);
	}
}
