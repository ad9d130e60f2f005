using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Utils;

/// <summary>
/// The park's camera, on the main camera object. It orbits a point of the ground: a drag pans the
/// point, a pinch zooms, a twist turns around it, and it eases towards what it is asked to show.
/// The point is kept within the park's ground (SetBB2D) and a margin around it. Panning stops
/// while an entity is moved or ground is painted, and while translation is locked (the coaster
/// builder). The coaster builder can also place the camera freely and then give it back.
/// </summary>
public class ParkCamera : MonoBehaviour, IEventObserver
{
	private const float PITCH = 50f;
	private const float ZOOM_UNIT = 10f;
	private const float MIN_ZOOM_DIST = 4f;
	private const float MAX_ZOOM_DIST = 30f;
	private const float DEFAULT_ZOOM_DIST = 13f;
	private const float PINCH_ZOOM_SPEED = 20f;
	private const float EASING_SPEED = 8f;

	/// <summary>
	/// The point may leave the ground by this much, so the entrance in front of it can be seen.
	/// </summary>
	private const float BOUNDS_MARGIN = 100f;

	private WorldBounds bounds;

	private Vector2 destPos = Vector2.zero;
	private Vector2 currentPos = Vector2.zero;
	private float destZoomDist = DEFAULT_ZOOM_DIST;
	private float currentZoomDist = DEFAULT_ZOOM_DIST;
	private float destRotation = 0f;
	private float currentRotation = 0f;

	private bool translationLocked = false;
	private bool panBlockedByEditor = false;

	/// <summary>
	/// True while the coaster builder places the camera itself.
	/// </summary>
	private bool freeCamera = false;

	private readonly Type[] eventTypes = new Type[]
	{
		typeof(ParkEditorEvent)
	};

	void OnEnable()
	{
		InputSystem.onDrag += OnDrag;
		InputSystem.onPinch += OnPinch;
		InputSystem.onTwist += OnTwist;
		EventSystem.Register(this, eventTypes);
	}

	void OnDisable()
	{
		InputSystem.onDrag -= OnDrag;
		InputSystem.onPinch -= OnPinch;
		InputSystem.onTwist -= OnTwist;
		EventSystem.Unregister(this, eventTypes);
	}

	void Start()
	{
		ApplyPose(true);
	}

	void LateUpdate()
	{
		if (freeCamera)
		{
			return;
		}
		ApplyPose(false);
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (!(gameEvent is ParkEditorEvent))
		{
			return;
		}
		switch ((ParkEditorEvent)(int)gameEvent)
		{
			case ParkEditorEvent.MovingParkEntityStart:
			case ParkEditorEvent.PaintingPathStart:
			case ParkEditorEvent.PaintingFenceStarted:
				panBlockedByEditor = true;
				break;
			case ParkEditorEvent.MovingParkEntityEnded:
			case ParkEditorEvent.PaintingPathEnded:
			case ParkEditorEvent.PaintingFenceEnded:
				panBlockedByEditor = false;
				break;
		}
	}

	#region Input

	private void OnDrag(Vector2 prevPosition, Vector2 currentPosition)
	{
		if (translationLocked || panBlockedByEditor || freeCamera)
		{
			return;
		}
		Vector3 delta = CameraUtils.ScreenToGround(prevPosition, 0f) - CameraUtils.ScreenToGround(currentPosition, 0f);
		SetDestPos(destPos + new Vector2(delta.x, delta.z));
		currentPos = destPos;
	}

	private void OnPinch(float screenPinchRatio)
	{
		if (freeCamera)
		{
			return;
		}
		SetZoomDist(destZoomDist - screenPinchRatio * PINCH_ZOOM_SPEED);
	}

	private void OnTwist(float angleChange)
	{
		if (freeCamera)
		{
			return;
		}
		SetRotationPos(destRotation + angleChange);
	}

	#endregion

	#region Orbit

	/// <summary>
	/// The ground area the camera's point keeps within. The first time, the camera starts over
	/// the front of the ground, where the entrance and the land owned at first are.
	/// </summary>
	public void SetBB2D(WorldBounds worldBounds)
	{
		bool firstBounds = bounds == null;
		bounds = worldBounds;
		if (firstBounds)
		{
			SetDestPos(new Vector2((bounds.minX + bounds.maxX) / 2f, bounds.minZ + (bounds.maxZ - bounds.minZ) / 4f));
			currentPos = destPos;
			ApplyPose(true);
		}
		else
		{
			SetDestPos(destPos);
		}
	}

	/// <summary>
	/// The ground point (x, z) to look at.
	/// </summary>
	public void SetDestPos(Vector2 groundPosition)
	{
		if (bounds != null)
		{
			Vector3 clamped = bounds.ClampPoint(new Vector3(groundPosition.x, 0f, groundPosition.y), BOUNDS_MARGIN);
			groundPosition = new Vector2(clamped.x, clamped.z);
		}
		destPos = groundPosition;
	}

	public void SetZoomDist(float zoomDist)
	{
		destZoomDist = Mathf.Clamp(zoomDist, MIN_ZOOM_DIST, MAX_ZOOM_DIST);
	}

	/// <summary>
	/// The turn around the point, in degrees.
	/// </summary>
	public void SetRotationPos(float rotation)
	{
		destRotation = rotation;
	}

	public void LockTranslation(bool locked)
	{
		translationLocked = locked;
	}

	/// <summary>
	/// Eases the pose towards the asked point, zoom and turn (at once when snap is set) and places
	/// the camera on its orbit.
	/// </summary>
	private void ApplyPose(bool snap)
	{
		float t = snap ? 1f : Mathf.Clamp01(EASING_SPEED * Time.deltaTime);
		currentPos = currentPos + (destPos - currentPos) * t;
		currentZoomDist = Mathf.Lerp(currentZoomDist, destZoomDist, t);
		// The turn goes the short way round.
		float rotationDifference = Mathf.Repeat(destRotation - currentRotation + 180f, 360f) - 180f;
		currentRotation += rotationDifference * t;

		Quaternion orientation = Quaternion.Euler(PITCH, currentRotation, 0f);
		Vector3 focus = new Vector3(currentPos.x, 0f, currentPos.y);
		transform.rotation = orientation;
		transform.position = focus - orientation * Vector3.forward * (currentZoomDist * ZOOM_UNIT);
	}

	#endregion

	#region Free placement (coaster builder)

	public void SetCameraPositionAndRotation(Vector3 position, Vector3 eulerRotation)
	{
		freeCamera = true;
		transform.position = position;
		transform.rotation = Quaternion.Euler(eulerRotation.x, eulerRotation.y, eulerRotation.z);
	}

	public void SetCameraPositionAndAlignToVector(Vector3 position, Vector3 forward)
	{
		freeCamera = true;
		transform.position = position;
		if (forward != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(forward);
		}
	}

	/// <summary>
	/// Looks at the node from where the camera looks now, at that distance.
	/// </summary>
	public void SetCameraPositionToNode(GameObject node, float distance)
	{
		SetCameraCenteredToPoint(node, transform.forward, distance);
	}

	/// <summary>
	/// Looks at the object along the direction, from that distance.
	/// </summary>
	public void SetCameraCenteredToPoint(GameObject target, Vector3 direction, float distance)
	{
		if (target == null)
		{
			return;
		}
		Vector3 forward = direction == Vector3.zero ? transform.forward : direction.normalized;
		SetCameraPositionAndAlignToVector(target.transform.position - forward * Mathf.Abs(distance), forward);
	}

	/// <summary>
	/// Back to orbiting the ground point the camera looks at now.
	/// </summary>
	public void ReturnCameraToNormalPosition()
	{
		if (!freeCamera)
		{
			return;
		}
		freeCamera = false;
		Vector3 lookedAt = CameraUtils.ScreenToGround(new Vector2(Screen.width / 2f, Screen.height / 2f), 0f);
		SetDestPos(new Vector2(lookedAt.x, lookedAt.z));
		currentPos = destPos;
	}

	#endregion
}
