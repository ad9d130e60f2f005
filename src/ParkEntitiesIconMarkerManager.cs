/*
 * Keeps one manager, made the first time Instance is read, that owns a marker for each entity and
 * one for the entrance, all placed under a single scene object created with the first marker. An
 * entity's marker is made only when its state first needs showing, then reused and hidden rather
 * than destroyed. Dispose drops the map, destroys the shared parent and clears the manager, so
 * IsActive is false until Instance is read again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bubbles over the park's entities and its entrance: one marker each, made when first
/// needed, showing what the player can do there.
/// </summary>
public class ParkEntitiesIconMarkerManager
{
	private const string MARKERS_PARENT_NAME = "ParkEntitiesIconMarkers";
	private const string MARKER_PREFAB_PATH = "Billboards/ParkEntityIconMarkerUI";

	/// <summary>
	/// Stays null until Instance is read; IsActive lets callers skip marker work without creating
	/// the manager.
	/// </summary>
	private static ParkEntitiesIconMarkerManager instance;

	/// <summary>
	/// A hidden marker stays here, so later state changes reuse it.
	/// </summary>
	private readonly Dictionary<ParkEntity, ParkEntityIconMarker> markers = new Dictionary<ParkEntity, ParkEntityIconMarker>();
	private ParkEntityIconMarker entranceMarker;
	private GameObject markersParent;

	public static ParkEntitiesIconMarkerManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ParkEntitiesIconMarkerManager();
			}
			return instance;
		}
	}

	public static bool IsActive()
	{
		return instance != null;
	}

	private ParkEntityIconMarker CreateMarker(string name)
	{
		// Made once and shared by every marker; after Dispose a new one is made with the next
		// marker.
		if (markersParent == null)
		{
			markersParent = new GameObject(MARKERS_PARENT_NAME);
		}
		GameObject prefab = Resources.Load<GameObject>(MARKER_PREFAB_PATH);
		// Without the prefab a bare object is made and the component added below, so a marker is
		// always returned.
		GameObject markerObject = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
		markerObject.name = name;
		markerObject.transform.SetParent(markersParent.transform);
		ParkEntityIconMarker marker = markerObject.GetComponent<ParkEntityIconMarker>();
		if (marker == null)
		{
			marker = markerObject.AddComponent<ParkEntityIconMarker>();
		}
		return marker;
	}

	#region Entrance

	public void AddParkEntranceIconMarker()
	{
		// Only one entrance marker exists, and none before a park is current.
		if (entranceMarker != null || ParkManager.currentPark == null)
		{
			return;
		}
		entranceMarker = CreateMarker("ParkEntranceIconMarker");
		entranceMarker.InitializeForParkEntrance(ParkManager.currentPark.GetParkEntrance());
		entranceMarker.SetMarker(ParkEntityIconMarker.Marker.None);
	}

	public void UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker marker)
	{
		if (entranceMarker == null)
		{
			AddParkEntranceIconMarker();
		}
		// Still null when no park is current, and then the request is dropped.
		if (entranceMarker != null)
		{
			entranceMarker.SetMarker(marker);
		}
	}

	public void RemoveParkEntranceIconMarker()
	{
		if (entranceMarker != null)
		{
			entranceMarker.Dispose();
			entranceMarker = null;
		}
	}

	#endregion

	#region Entities

	/// <summary>
	/// The entity's bubble follows its state: broken first, then a full store, then coins to
	/// collect, else hidden.
	/// </summary>
	public void UpdateParkEntityIconMarker(ParkEntity parkEntity)
	{
		if (parkEntity == null || parkEntity.IsDisposed)
		{
			return;
		}
		ParkEntityIconMarker.Marker state = GetMarkerToShow(parkEntity);

		ParkEntityIconMarker marker;
		markers.TryGetValue(parkEntity, out marker);
		if (marker == null)
		{
			// An entity with nothing to show and no marker gets no object at all.
			if (state == ParkEntityIconMarker.Marker.None)
			{
				return;
			}
			marker = CreateMarker("ParkEntityIconMarker_" + parkEntity.parkEntityData.identificationName + "_" + parkEntity.instanceNumber);
			marker.InitializeForParkEntity(parkEntity);
			markers[parkEntity] = marker;
		}
		marker.SetMarker(state);
	}

	private static ParkEntityIconMarker.Marker GetMarkerToShow(ParkEntity parkEntity)
	{
		// The order decides: a broken ride holding coins shows Broken, and a full store shows
		// CollectFull rather than Collect.
		BreakableBrick breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
		if (breakableBrick != null && breakableBrick.IsBroken)
		{
			return ParkEntityIconMarker.Marker.Broken;
		}
		CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
		if (collectableBrick != null)
		{
			if (collectableBrick.IsFull())
			{
				return ParkEntityIconMarker.Marker.CollectFull;
			}
			if (collectableBrick.IsFilledToCollect() > 0)
			{
				return ParkEntityIconMarker.Marker.Collect;
			}
		}
		return ParkEntityIconMarker.Marker.None;
	}

	public void RemoveParkEntityIconMarker(ParkEntity parkEntity)
	{
		ParkEntityIconMarker marker;
		if (parkEntity != null && markers.TryGetValue(parkEntity, out marker))
		{
			markers.Remove(parkEntity);
			if (marker != null)
			{
				marker.Dispose();
			}
		}
	}

	#endregion

	public void Dispose()
	{
		// Markers are not disposed one by one; destroying markersParent below takes them with it.
		markers.Clear();
		entranceMarker = null;
		if (markersParent != null)
		{
			Object.Destroy(markersParent);
			markersParent = null;
		}
		instance = null;
	}
}
