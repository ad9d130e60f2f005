using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The signs over the land plots for sale, one per plot still locked; at most one has its bubbles
/// open.
/// </summary>
public class ParkExpansionIconMarkerManager
{
	private const string MARKERS_PARENT_NAME = "ParkExpansionIconMarkers";
	private const string MARKER_PREFAB_PATH = "Billboards/ParkExpansionIconMarkerUI";

	private static ParkExpansionIconMarkerManager instance;

	private readonly List<ParkExpansionIconMarker> markers = new List<ParkExpansionIconMarker>();
	private ParkExpansionIconMarker openedMarker;
	private GameObject markersParent;

	public static ParkExpansionIconMarkerManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ParkExpansionIconMarkerManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// A sign for a plot still for sale; owned plots and missing ones get none.
	/// </summary>
	public void AddParkExpansionIconMarker(ParkExpansion parkExpansion)
	{
		if (parkExpansion == null || !parkExpansion.IsLocked())
		{
			return;
		}
		if (markersParent == null)
		{
			markersParent = new GameObject(MARKERS_PARENT_NAME);
		}
		GameObject prefab = Resources.Load<GameObject>(MARKER_PREFAB_PATH);
		GameObject markerObject = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
		markerObject.name = "ParkExpansionIconMarker_" + parkExpansion.ParkExpansionID;
		markerObject.transform.SetParent(markersParent.transform);
		ParkExpansionIconMarker marker = markerObject.GetComponent<ParkExpansionIconMarker>();
		if (marker == null)
		{
			marker = markerObject.AddComponent<ParkExpansionIconMarker>();
		}
		marker.Initialize(parkExpansion);
		markers.Add(marker);
	}

	/// <summary>
	/// The plot was bought: its sign has gone with it.
	/// </summary>
	public void RemoveParkExpansionIconMarker(ParkExpansion parkExpansion)
	{
		for (int i = markers.Count - 1; i >= 0; i--)
		{
			if (markers[i] == null || markers[i].ParkExpansion == parkExpansion)
			{
				if (markers[i] == openedMarker)
				{
					openedMarker = null;
				}
				markers.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Opens the bubbles of a plot's sign, closing any other.
	/// </summary>
	public void OpenIconMarkerBubbles(int parkExpansionID)
	{
		CloseCurrentlyOpenedIconMarker();
		for (int i = 0; i < markers.Count; i++)
		{
			if (markers[i] != null && markers[i].ParkExpansion != null && markers[i].ParkExpansion.ParkExpansionID == parkExpansionID)
			{
				markers[i].OpenBubbles();
				openedMarker = markers[i];
				return;
			}
		}
	}

	public void CloseCurrentlyOpenedIconMarker()
	{
		if (openedMarker != null)
		{
			openedMarker.CloseBubbles();
			openedMarker = null;
		}
	}

	/// <summary>
	/// After a purchase, which plots can be bought has changed.
	/// </summary>
	public void UpdateAllParkExpansionIconMarkerBubbles()
	{
		for (int i = 0; i < markers.Count; i++)
		{
			if (markers[i] != null)
			{
				markers[i].UpdateBubbles();
			}
		}
	}

	public void Dispose()
	{
		markers.Clear();
		openedMarker = null;
		if (markersParent != null)
		{
			Object.Destroy(markersParent);
			markersParent = null;
		}
		instance = null;
	}
}
