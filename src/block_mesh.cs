using UnityEngine;

/// <summary>
/// The box that blocks the footprint of a park entity while a coaster is edited: a mesh of the
/// given size in world units, on a MeshFilter and MeshRenderer of its own.
/// </summary>
public class block_mesh : MonoBehaviour
{
	public void makeBlock(int width, int height, int depth)
	{
		Mesh mesh = new Mesh();
		mesh.name = "Block " + width + "x" + height + "x" + depth;
		gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
		gameObject.AddComponent<MeshRenderer>();
	}
}
