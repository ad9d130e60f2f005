using System.Reflection;
using UnityEngine;

/// <summary>
/// What a wooden coaster's support builder prefab holds, which is not written, beyond blank
/// placeholders: its post prefab (WoodenSupport) and the post's piece, a mesh with a material
/// that every piece made from it shares, so that TrackMeshCombiner combines the pieces. The post
/// and the piece are prefabs, not in the scene: they stay hidden, and only their copies show.
/// </summary>
public static class WoodenSupportPrefab
{
	private const string PREFAB_NAME = "WoodenSupportBuilder";
	private const BindingFlags PRIVATE = BindingFlags.Instance | BindingFlags.NonPublic;

	public static void Build()
	{
		GameObject prefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + PREFAB_NAME);
		if (prefab == null || prefab.GetComponents<WoodenSupportBuilder>().Length > 0)
		{
			return;
		}
		WoodenSupportBuilder builder = prefab.AddComponent<WoodenSupportBuilder>();
		GameObject post = (GameObject)typeof(WoodenSupportBuilder).GetField("supportPrefab", PRIVATE).GetValue(builder);
		GameObject piece = (GameObject)typeof(WoodenSupport).GetField("support", PRIVATE).GetValue(post.AddComponent<WoodenSupport>());
		piece.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		// The renderer keeps the blank material it gives when first asked.
		piece.AddComponent<MeshRenderer>().sharedMaterial.name = "WoodenSupport";
		piece.SetActive(false);
		post.SetActive(false);
	}
}
