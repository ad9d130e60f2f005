using UnityEngine;

namespace Evrivik.RCTM.Utils
{
	/// <summary>
	/// Screen points turned into the park: where a finger points on the ground, and what collider
	/// it touches.
	/// </summary>
	public static class CameraUtils
	{
		/// <summary>
		/// The point of the horizontal plane at groundHeight under a screen point, seen from the
		/// main camera. A ray that never meets the plane (looking up) gives its point at the far
		/// clip distance, brought down to the plane.
		/// </summary>
		public static Vector3 ScreenToGround(Vector2 screenPosition, float groundHeight)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return new Vector3(screenPosition.x, groundHeight, screenPosition.y);
			}
			Ray ray = camera.ScreenPointToRay(screenPosition);
			Plane ground = new Plane(Vector3.up, new Vector3(0f, groundHeight, 0f));
			float enter;
			if (ground.Raycast(ray, out enter))
			{
				return ray.GetPoint(enter);
			}
			Vector3 far = ray.GetPoint(camera.farClipPlane);
			return new Vector3(far.x, groundHeight, far.z);
		}

		/// <summary>
		/// The collider the finger touches first, or null.
		/// </summary>
		public static Collider RaycastFromInput(Vector2 screenPosition)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return null;
			}
			RaycastHit hit;
			if (Physics.Raycast(camera.ScreenPointToRay(screenPosition), out hit))
			{
				return hit.collider;
			}
			return null;
		}
	}
}
