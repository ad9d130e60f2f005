using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fence around the owned land. The park is a 4 by 4 grid of plots; a fence piece stands on
/// each side of every plot and is shown while exactly one of the two plots it separates is owned
/// (outside the grid counts as not owned). The park starts owning the two middle plots of the two
/// front rows; every plot bought toggles its four sides. Posts stand at the corners and show while
/// a fence piece beside them does.
/// </summary>
public class FenceManager
{
	public const int PLOTS_PER_SIDE = 4;

	private const string FENCES_PARENT_NAME = "ParkBorderFences";

	private static readonly Point[] startingPlots = new Point[]
	{
		new Point(1, 0), new Point(2, 0), new Point(1, 1), new Point(2, 1)
	};

	// horizontalFences[x, y]: the piece along the front edge of plot (x, y); y runs to 4 for the
	// back edge of the last row. verticalFences[x, y]: the piece along the left edge of plot
	// (x, y); x runs to 4.
	private ParkFence[,] horizontalFences;
	private ParkFence[,] verticalFences;
	private ParkFenceConnector[,] connectors;
	private GameObject fencesParent;

	public FenceManager()
	{
	}

	/// <summary>
	/// Makes every fence piece and post, hidden, then shows the fence around the starting land.
	/// </summary>
	public void InitFences()
	{
		fencesParent = new GameObject(FENCES_PARENT_NAME);
		horizontalFences = new ParkFence[PLOTS_PER_SIDE, PLOTS_PER_SIDE + 1];
		verticalFences = new ParkFence[PLOTS_PER_SIDE + 1, PLOTS_PER_SIDE];
		connectors = new ParkFenceConnector[PLOTS_PER_SIDE + 1, PLOTS_PER_SIDE + 1];

		WorldBounds land = ParkManager.currentParkManager.GetWorld().GetWorldBounds();
		float plotSize = (land.maxX - land.minX) / PLOTS_PER_SIDE;

		for (int x = 0; x <= PLOTS_PER_SIDE; x++)
		{
			for (int y = 0; y <= PLOTS_PER_SIDE; y++)
			{
				connectors[x, y] = CreateConnector(new Vector3(land.minX + x * plotSize, 0f, land.minZ + y * plotSize));
			}
		}
		for (int x = 0; x < PLOTS_PER_SIDE; x++)
		{
			for (int y = 0; y <= PLOTS_PER_SIDE; y++)
			{
				horizontalFences[x, y] = CreateFence(new Vector3(land.minX + (x + 0.5f) * plotSize, 0f, land.minZ + y * plotSize), 0f);
				connectors[x, y].AddParkFence(horizontalFences[x, y]);
				connectors[x + 1, y].AddParkFence(horizontalFences[x, y]);
			}
		}
		for (int x = 0; x <= PLOTS_PER_SIDE; x++)
		{
			for (int y = 0; y < PLOTS_PER_SIDE; y++)
			{
				verticalFences[x, y] = CreateFence(new Vector3(land.minX + x * plotSize, 0f, land.minZ + (y + 0.5f) * plotSize), 90f);
				connectors[x, y].AddParkFence(verticalFences[x, y]);
				connectors[x, y + 1].AddParkFence(verticalFences[x, y]);
			}
		}

		for (int i = 0; i < startingPlots.Length; i++)
		{
			ToggleFences(startingPlots[i]);
		}
	}

	private ParkFence CreateFence(Vector3 position, float angle)
	{
		GameObject prefab = FenceResourceManager.IsActive() ? FenceResourceManager.Instance.GetParkFencePrefab() : null;
		GameObject fenceObject = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject("ParkFence");
		fenceObject.transform.SetParent(fencesParent.transform);
		fenceObject.transform.position = position;
		fenceObject.transform.rotation = Quaternion.Euler(0f, angle, 0f);
		ParkFence fence = fenceObject.GetComponent<ParkFence>();
		if (fence == null)
		{
			fence = fenceObject.AddComponent<ParkFence>();
		}
		fence.SetPresence(false);
		return fence;
	}

	private ParkFenceConnector CreateConnector(Vector3 position)
	{
		GameObject prefab = FenceResourceManager.IsActive() ? FenceResourceManager.Instance.GetParkFenceConnectorPrefab() : null;
		GameObject connectorObject = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject("ParkFenceConnector");
		connectorObject.transform.SetParent(fencesParent.transform);
		connectorObject.transform.position = position;
		ParkFenceConnector connector = connectorObject.GetComponent<ParkFenceConnector>();
		if (connector == null)
		{
			connector = connectorObject.AddComponent<ParkFenceConnector>();
		}
		return connector;
	}

	/// <summary>
	/// Toggles the four sides of a plot, then the posts at its corners. A position outside the
	/// grid (an unknown plot) changes nothing.
	/// </summary>
	public void ToggleFences(Point plotPosition)
	{
		int x = plotPosition.x;
		int y = plotPosition.y;
		if (horizontalFences == null || x < 0 || y < 0 || x >= PLOTS_PER_SIDE || y >= PLOTS_PER_SIDE)
		{
			return;
		}

		horizontalFences[x, y].TogglePresence();
		horizontalFences[x, y + 1].TogglePresence();
		verticalFences[x, y].TogglePresence();
		verticalFences[x + 1, y].TogglePresence();

		connectors[x, y].UpdatePresence();
		connectors[x + 1, y].UpdatePresence();
		connectors[x, y + 1].UpdatePresence();
		connectors[x + 1, y + 1].UpdatePresence();
	}

	public void TintFences(Color colorToTint)
	{
		SetTintColorAndLevel(colorToTint, 0f);
	}

	public void RemoveFencesTint()
	{
		SetTintColorAndLevel(Color.white, 1f);
	}

	private void SetTintColorAndLevel(Color colorToTint, float level)
	{
		if (fencesParent == null)
		{
			return;
		}
		Renderer[] renderers = fencesParent.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].material.SetFloat("_Toggle", level);
			renderers[i].material.SetColor("_Color", colorToTint);
		}
	}

	public void Dispose()
	{
		if (fencesParent != null)
		{
			Object.Destroy(fencesParent);
			fencesParent = null;
		}
		horizontalFences = null;
		verticalFences = null;
		connectors = null;
	}
}
