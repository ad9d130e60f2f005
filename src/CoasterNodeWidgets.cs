using UnityEngine;

/// <summary>
/// The three handles shown on the selected track node or special insert in the coaster editor:
/// move (on the node), height (above it) and twist (beside it, to the camera's right). They follow
/// the node, and a touch is on a handle when it lands within the handle's radius on screen.
/// </summary>
public class CoasterNodeWidgets : MonoBehaviour
{
	public enum Mode
	{
		NodeEditing,
		InsertEditing
	}

	[SerializeField]
	private GameObject moveButton;

	[SerializeField]
	private GameObject heightButton;

	[SerializeField]
	private GameObject twistButton;

	/// <summary>
	/// The handles' distance from the node, in world units.
	/// </summary>
	[SerializeField]
	private float handleOffset = 8f;

	/// <summary>
	/// How far from a handle's centre a touch still presses it, in screen pixels.
	/// </summary>
	[SerializeField]
	private float handleScreenRadius = 48f;

	private GameObject nodeToFollow;
	private Mode mode = Mode.NodeEditing;

	/// <summary>
	/// Whether the handles edit a track node or a whole special insert.
	/// </summary>
	public void SetMode(Mode mode)
	{
		this.mode = mode;
	}

	public void SetNodeToFollow(GameObject node)
	{
		nodeToFollow = node;
		FollowNode();
	}

	public bool IsMoveButtonPressed(Vector2 screenPosition)
	{
		return IsHandlePressed(moveButton, screenPosition);
	}

	public bool IsTwistButtonPressed(Vector2 screenPosition)
	{
		return IsHandlePressed(twistButton, screenPosition);
	}

	public bool IsHeightButtonPressed(Vector2 screenPosition)
	{
		return IsHandlePressed(heightButton, screenPosition);
	}

	private void LateUpdate()
	{
		FollowNode();
	}

	private void FollowNode()
	{
		if (nodeToFollow == null)
		{
			return;
		}
		Vector3 nodePosition = nodeToFollow.transform.position;
		transform.position = nodePosition;

		Vector3 side = Vector3.right;
		Camera camera = Camera.main;
		if (camera != null)
		{
			side = camera.transform.right;
			side.y = 0f;
			side = side.sqrMagnitude > 1e-6f ? side.normalized : Vector3.right;
		}
		if (moveButton != null)
		{
			moveButton.transform.position = nodePosition;
		}
		if (heightButton != null)
		{
			heightButton.transform.position = nodePosition + Vector3.up * handleOffset;
		}
		if (twistButton != null)
		{
			twistButton.transform.position = nodePosition + side * handleOffset;
		}
	}

	private bool IsHandlePressed(GameObject handle, Vector2 screenPosition)
	{
		if (handle == null || nodeToFollow == null || !gameObject.activeInHierarchy || !handle.activeInHierarchy)
		{
			return false;
		}
		Camera camera = Camera.main;
		if (camera == null)
		{
			return false;
		}
		FollowNode();
		Vector3 onScreen = camera.WorldToScreenPoint(handle.transform.position);
		// A handle behind the camera cannot be touched.
		if (onScreen.z <= 0f)
		{
			return false;
		}
		return (new Vector2(onScreen.x, onScreen.y) - screenPosition).magnitude <= handleScreenRadius;
	}
}
