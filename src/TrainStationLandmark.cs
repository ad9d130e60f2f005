using UnityEngine;

/// <summary>
/// The train station of the park's scenery. Its sign stands over it.
/// </summary>
public class TrainStationLandmark : MonoBehaviour
{
	void Start()
	{
		TrainStationIconMarkerManager.Instance.SetLandmark(this);
	}
}
