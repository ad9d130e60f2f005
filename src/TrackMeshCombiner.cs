using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;

/// <summary>
/// The finished look of a coaster's track: the rail extruded along the spline and the supports,
/// combined into one mesh per material on this object, so the editor's live rail and supports
/// can be destroyed. Entering the editor destroys this object again.
/// </summary>
public class TrackMeshCombiner : MonoBehaviour
{
	/// <summary>
	/// Combines the meshes of the rail (the ExtrudeMesh object) and of the supports (the
	/// CoasterSupportsManager object, and a wooden coaster's WoodenSupports object beside it) under
	/// visualComponentsObject, and puts this object, with the combined meshes, under it.
	/// </summary>
	public void MeshCombineTracks(GameObject visualComponentsObject)
	{
		List<MeshFilter> sources = new List<MeshFilter>();
		ExtrudeMesh rail = visualComponentsObject.GetComponentInChildren<ExtrudeMesh>();
		if (rail != null)
		{
			sources.AddRange(rail.GetComponentsInChildren<MeshFilter>());
		}
		CoasterSupportsManager supports = visualComponentsObject.GetComponentInChildren<CoasterSupportsManager>();
		if (supports != null)
		{
			sources.AddRange(supports.GetComponentsInChildren<MeshFilter>());
		}
		WoodenSupportBuilder woodenSupports = visualComponentsObject.GetComponentInChildren<WoodenSupportBuilder>();
		if (woodenSupports != null)
		{
			sources.AddRange(woodenSupports.GetComponentsInChildren<MeshFilter>());
		}

		// One combined mesh per material, as the engine combines them.
		Dictionary<Material, List<Mesh>> meshesByMaterial = new Dictionary<Material, List<Mesh>>();
		List<Material> materials = new List<Material>();
		for (int i = 0; i < sources.Count; i++)
		{
			MeshFilter filter = sources[i];
			MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
			if (filter.sharedMesh == null || renderer == null || renderer.sharedMaterial == null)
			{
				continue;
			}
			Material material = renderer.sharedMaterial;
			if (!meshesByMaterial.ContainsKey(material))
			{
				meshesByMaterial[material] = new List<Mesh>();
				materials.Add(material);
			}
			meshesByMaterial[material].Add(filter.sharedMesh);
		}

		transform.SetParent(visualComponentsObject.transform, true);
		for (int i = 0; i < materials.Count; i++)
		{
			GameObject part = new GameObject("CombinedTrack " + materials[i].name);
			part.transform.SetParent(transform, false);
			Mesh combined = new Mesh();
			combined.name = "CombinedTrack_" + materials[i].name + "_" + meshesByMaterial[materials[i]].Count;
			part.AddComponent<MeshFilter>().sharedMesh = combined;
			MeshRenderer renderer = part.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = materials[i];
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			renderer.receiveShadows = true;
		}
	}
}
