using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The walking visitors shown for demonstration; it owns their objects and lets them go on
/// Dispose.
/// </summary>
public class DemoPeepController
{
	private readonly List<GameObject> demoPeeps = new List<GameObject>();

	public void Dispose()
	{
		for (int i = 0; i < demoPeeps.Count; i++)
		{
			if (demoPeeps[i] != null)
			{
				Object.Destroy(demoPeeps[i]);
			}
		}
		demoPeeps.Clear();
	}
}
