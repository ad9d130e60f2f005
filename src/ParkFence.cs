/*
 * Shows or hides one fence object according to an on flag, which starts false, so it is hidden on
 * Start unless set first.
 */
using UnityEngine;

public class ParkFence : MonoBehaviour
{
	private bool isOn;

	public bool IsOn()
	{
		return isOn;
	}

	void Start()
	{
		gameObject.SetActive (isOn);
	}

	public void TogglePresence()
	{
		isOn = !isOn;
		gameObject.SetActive (isOn);
	}

	public void SetPresence(bool presence)
	{
		isOn = presence;
		gameObject.SetActive (presence);
	}

	public void Dispose()
	{
		Destroy (gameObject);
	}
}
