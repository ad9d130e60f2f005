using Dreamteck.Splines;
using UnityEngine;

/// <summary>
/// What a build-your-own coaster's model prefab holds, which is not written, beyond a blank
/// object: the station's visuals, and its track nodes, the points 0 to 3 that the editor cannot
/// move (CoasterEditor.NonEditableNodesIndex). They stand level, in a line across the station, at
/// the editor's node spacing of 10.
/// </summary>
public static class CoasterModelPrefab
{
	private const float NODE_SPACING = 10f;

	public static void Build(GameObject model)
	{
		GameObject nodePrefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + CoasterEditor.TrackNodePrefab);
		if (model == null || nodePrefab == null)
		{
			return;
		}
		model.AddComponent<CoasterStationVisuals>();
		int count = CoasterEditor.NonEditableNodesIndex;
		for (int i = 0; i < count; i++)
		{
			Node node = Object.Instantiate(nodePrefab, model.transform).GetComponent<Node>();
			node.transform.localPosition = new Vector3((i - (count - 1) * 0.5f) * NODE_SPACING, 0f, 0f);
		}
	}
}
