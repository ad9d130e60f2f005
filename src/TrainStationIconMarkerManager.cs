using UnityEngine;

/// <summary>
/// The sign over the train station landmark, whose bubbles open and close.
/// </summary>
public class TrainStationIconMarkerManager
{
	private const string MARKER_NAME = "TrainStationIconMarker";
	private const string MARKER_PREFAB_PATH = "Billboards/TrainStationIconMarkerUI";
	private const float HEIGHT_ABOVE_GROUND = 30f;

	private static TrainStationIconMarkerManager instance;

	private GameObject marker;
	private bool bubblesOpen = false;

	public static TrainStationIconMarkerManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new TrainStationIconMarkerManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// The sign is put over the landmark of the scene.
	/// </summary>
	public void SetLandmark(TrainStationLandmark landmark)
	{
		if (marker == null)
		{
			GameObject prefab = Resources.Load<GameObject>(MARKER_PREFAB_PATH);
			marker = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
			marker.name = MARKER_NAME;
		}
		marker.transform.position = landmark.transform.position + Vector3.up * HEIGHT_ABOVE_GROUND;
		marker.SetActive(!bubblesOpen);
	}

	/// <summary>
	/// The bubbles open in place of the sign.
	/// </summary>
	public void OpenIconMarkerBubbles()
	{
		bubblesOpen = true;
		if (marker != null)
		{
			marker.SetActive(false);
		}
	}

	public void CloseIconMarkerBubbles()
	{
		bubblesOpen = false;
		if (marker != null)
		{
			marker.SetActive(true);
		}
	}

	public void Dispose()
	{
		if (marker != null)
		{
			Object.Destroy(marker);
			marker = null;
		}
		bubblesOpen = false;
		instance = null;
	}
}
