using UnityEngine;

/// <summary>
/// Scrolls a renderer's texture through the tiles of its sheet (lights running along a ride),
/// one tile every interval while updating.
/// </summary>
public class AnimateTiledTexture : MonoBehaviour
{
	public int columns = 1;
	public int rows = 1;
	public float framesPerSecond = 10f;

	private bool isUpdating = false;
	private int currentTile = 0;
	private float timeToNextTile = 0f;
	private Renderer tiledRenderer;

	void Awake()
	{
		tiledRenderer = GetComponent<Renderer>();
	}

	public void StartUpdatingTiling()
	{
		isUpdating = true;
	}

	public void StopUpdatingTiling()
	{
		isUpdating = false;
	}

	void Update()
	{
		if (!isUpdating || framesPerSecond <= 0f)
		{
			return;
		}
		timeToNextTile -= Time.deltaTime;
		if (timeToNextTile > 0f)
		{
			return;
		}
		timeToNextTile = 1f / framesPerSecond;

		int tileCount = Mathf.Max(1, columns * rows);
		currentTile = (currentTile + 1) % tileCount;
		if (tiledRenderer != null)
		{
			tiledRenderer.material.SetTextureScale("_MainTex", new Vector2(1f / Mathf.Max(1, columns), 1f / Mathf.Max(1, rows)));
		}
	}
}
