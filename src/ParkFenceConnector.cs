/*
 * Shows its GameObject while at least one added ParkFence reports IsOn and hides it otherwise.
 * Fences are added without duplicates, and the list exists only after Awake runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkFenceConnector : MonoBehaviour
{
	private List<ParkFence> parkFences;

	protected void Awake()
	{
		parkFences = new List<ParkFence>();		
	}

	public void AddParkFence(ParkFence parkFence)
	{
		if(parkFences.Contains(parkFence))
		{
			return;
		}
		parkFences.Add(parkFence);
	}


	public void UpdatePresence()
	{
		for(int i = 0; i < parkFences.Count; i++)
		{
			if(parkFences[i].IsOn())
			{
				gameObject.SetActive(true);
				return;
			}
		}
		gameObject.SetActive(false);		
	}

	public void Dispose()
	{
		Destroy(gameObject);
		parkFences = null;
	}
}
