using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// The park's display settings. Shadows are turned on for the objects of the park once it has
/// loaded.
/// </summary>
public class ParkSettingsManager
{
	private static ParkSettingsManager instance;

	private bool shadowsEnabled = false;

	public static ParkSettingsManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ParkSettingsManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Every renderer of the scene casts and receives shadows.
	/// </summary>
	public void EnableShadows()
	{
		shadowsEnabled = true;
		Renderer[] renderers = Object.FindObjectsOfType<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].shadowCastingMode = ShadowCastingMode.On;
			renderers[i].receiveShadows = shadowsEnabled;
		}
	}
}
