/*
 * Represents one purchasable land plot shown while it is locked. ParkExpansionManager initializes
 * it with its world blocks, corner blocks, data values and buy callback. Buying it unlocks every
 * block, disposes of its icon marker and hides it. Dispose drops all references and destroys it.
 */
using UnityEngine;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Player;

[RequireComponent(typeof(SphereCollider))]
public class ParkExpansion : MonoBehaviour
{
	private const string PARK_EXPANSION_ICON_MARKER = "Billboards/ParkExpansionIconMarkerUI";

	WorldBlock[] expansionBlocks;
	WorldBlock bottomLeftCornerWorldBlock;
	WorldBlock topRightCornerWorldBlock;

	[SerializeField]
	private MeshRenderer visualPurchaseSign;

	public int ParkExpansionID
	{
		get
		{
			return parkExpansionID;
		}
	}
	private int parkExpansionID;

	public int PlayerLevelRequirement
	{
		get
		{
			return playerLevelRequirement;
		}
	}
	private int playerLevelRequirement;

	public int CostToPurchase
	{
		get
		{
			return costToPurchase;
		}
	}
	private int costToPurchase;

	private bool isLocked;

	private ParkExpansionIconMarker iconMarker;
	
	private ParkExpansionManager.BuyExpansionEventHandler buyEventHandler;

	/// <summary>
	/// Only locked plots stay active. An unlocked plot is hidden at once.
	/// </summary>
	public void InitializeParkExpansion(ParkExpansionData parkExpansionData, WorldBlock[] expansionBlocks, WorldBlock bottomLeftCornerWorldBlock, WorldBlock topRightCornerWorldBlock, bool startLocked, ParkExpansionManager.BuyExpansionEventHandler buyEventHandler)
	{
		this.isLocked = startLocked;
		this.expansionBlocks = expansionBlocks;
		this.parkExpansionID = parkExpansionData.parkExpansionID;
		this.playerLevelRequirement = parkExpansionData.pLevelRequired;
		this.costToPurchase = parkExpansionData.cost;
		this.bottomLeftCornerWorldBlock = bottomLeftCornerWorldBlock;
		this.topRightCornerWorldBlock = topRightCornerWorldBlock;

		if(startLocked)
		{
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}

		this.buyEventHandler = buyEventHandler;
	}
		
	/// <summary>
	/// SetIconMarkerReference must have been called first, because the marker is disposed here.
	/// Buying does not check the level or adjacency, and the callers are expected to check those.
	/// </summary>
	public void BuyParkExpansion()
	{
		visualPurchaseSign.enabled = false;
		isLocked = false;
		for(int blocks = 0; blocks < expansionBlocks.Length; ++blocks)
		{
			expansionBlocks[blocks].Unlock();
		}
		iconMarker.Dispose();
		gameObject.SetActive(false);
	}

	public bool IsPurchasable()
	{
		return IsRequiredLevelToBuy() && HasAdjacentUnlockedArea();
	}

	public bool HasAdjacentUnlockedArea()
	{
		// Only the two corner blocks are tested for an unlocked neighbour, not the edge blocks
		// between them.
		return bottomLeftCornerWorldBlock.HasAnUnlockedNeighbor() || topRightCornerWorldBlock.HasAnUnlockedNeighbor();
	}

	public bool IsRequiredLevelToBuy()
	{
		return Account.Instance.PlayerLevel >= playerLevelRequirement;
	}

	public bool IsLocked()
	{
		return isLocked;
	}

	public Vector3 GetMiddlePosition()
	{
		if (gameObject != null)
		{
			Vector3 pos = gameObject.transform.position;
			// The height is flattened to 0.
			return new Vector3 (pos.x, 0, pos.z);
		} 
		else
		{
			return Vector3.zero;
		}
	}

	public void SetIconMarkerReference(ParkExpansionIconMarker iconMarker)
	{
		// The first marker reference wins, and later calls are ignored.
		if (this.iconMarker != null) 
		{
			return;
		}

		this.iconMarker = iconMarker;
	}

	public void CallBuyEventHandler()
	{
		// Calls the handler supplied at initialization with this plot's ID.
		buyEventHandler (ParkExpansionID);
	}

	public void Dispose()
	{
		expansionBlocks = null;
		bottomLeftCornerWorldBlock = null;
		topRightCornerWorldBlock = null;
		iconMarker = null;
		buyEventHandler = null;

        if(visualPurchaseSign != null)
        {
            Destroy(visualPurchaseSign.gameObject);
        }
		Destroy (gameObject);
	}
}
