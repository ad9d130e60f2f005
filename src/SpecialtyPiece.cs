using System;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;

/// <summary>
/// A special insert (hill, helix, loop, corkscrew...) placed on a coaster track. The piece owns a
/// run of consecutive spline points, StartIndex to EndIndex inclusive; the points themselves live
/// in the track's SplineComputer. In the editor it has a selector (the object tapped to select it)
/// and one control node bound to each of its points.
/// The piece's shape comes from its card's track file, Resources/Coaster/SpecialInserts/[file]: the
/// points of the piece with its entry at the origin, heading along +Z.
/// </summary>
public class SpecialtyPiece
{
	public const string SpecialInsertsResourcesFolder = "SpecialInserts/";

	// The spacing kept between the piece's ends and the track points beside it, as for a node:
	// a point is added past 30 units and the neighbour removed under 10.
	private const float MaxDistanceToNeighbour = 30f;
	private const float MinDistanceToNeighbour = 10f;
	// The track length the spline can carry, as for a node move.
	private const int MaxTrackLength = 2000;

	[Serializable]
	private class ShapePoint
	{
		public float[] position = new float[0];
		public float[] normal = new float[0];
	}

	[Serializable]
	private class Shape
	{
		public ShapePoint[] points = new ShapePoint[0];
	}

	private readonly CoasterSpecialInsertData specialInsertData;
	private readonly Transform parent;
	private SplinePoint[] shape;
	private int pointCount;
	private int startIndex = -1;
	private bool placed;
	private SplineComputer computer;
	private readonly List<Node> controlNodes = new List<Node>();
	private bool controlNodesVisible;

	/// <summary>
	/// The object tapped to select the piece, kept at the piece's centre (its height is the
	/// piece's entry height). Null outside the editor.
	/// </summary>
	public GameObject Selector { get; private set; }

	/// <summary>
	/// The first spline point of the piece. A piece that was never laid on the track covers no
	/// point.
	/// </summary>
	public int StartIndex
	{
		get
		{
			return startIndex;
		}
		set
		{
			startIndex = value;
			placed = true;
		}
	}

	/// <summary>
	/// The last spline point of the piece (inclusive).
	/// </summary>
	public int EndIndex
	{
		get
		{
			return placed ? startIndex + pointCount - 1 : startIndex - 1;
		}
	}

	private SpecialtyPiece(CoasterSpecialInsertData specialInsertData, Transform parent)
	{
		this.specialInsertData = specialInsertData;
		this.parent = parent;
	}

	/// <summary>
	/// A new piece for the card, with the shape read from its track file; null when the card has
	/// no readable track file.
	/// </summary>
	public static SpecialtyPiece Create(CoasterSpecialInsertData specialInsertData, Transform parent)
	{
		if (specialInsertData == null)
		{
			return null;
		}
		SplinePoint[] shape = LoadShape(specialInsertData.file);
		if (shape == null)
		{
			return null;
		}
		SpecialtyPiece piece = new SpecialtyPiece(specialInsertData, parent);
		piece.shape = shape;
		piece.pointCount = shape.Length;
		return piece;
	}

	/// <summary>
	/// A piece rebuilt from a save: it covers the saved points, whose positions are already in
	/// the track.
	/// </summary>
	public static SpecialtyPiece CreateFromSave(CoasterSpecialInsertData specialInsertData, int startIndex, int endIndex, Transform parent)
	{
		if (specialInsertData == null || startIndex < 0 || endIndex < startIndex)
		{
			return null;
		}
		SpecialtyPiece piece = new SpecialtyPiece(specialInsertData, parent);
		piece.pointCount = endIndex - startIndex + 1;
		piece.StartIndex = startIndex;
		return piece;
	}

	private static SplinePoint[] LoadShape(string file)
	{
		if (string.IsNullOrEmpty(file))
		{
			return null;
		}
		TextAsset asset = Resources.Load<TextAsset>(CoasterEditor.CoasterResourcesFolder + SpecialInsertsResourcesFolder + file);
		if (asset == null)
		{
			return null;
		}
		Shape read;
		try
		{
			read = JsonUtility.FromJson<Shape>(asset.text);
		}
		catch (Exception e)
		{
			Debug.LogError("Unreadable special insert file " + file + ": " + e.Message);
			return null;
		}
		if (read == null || read.points == null || read.points.Length < 2)
		{
			return null;
		}
		SplinePoint[] points = new SplinePoint[read.points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			ShapePoint p = read.points[i];
			if (p == null || p.position == null || p.position.Length < 3)
			{
				return null;
			}
			points[i] = new SplinePoint(new Vector3(p.position[0], p.position[1], p.position[2]));
			points[i].normal = (p.normal != null && p.normal.Length >= 3) ? new Vector3(p.normal[0], p.normal[1], p.normal[2]).normalized : Vector3.up;
			points[i].size = 1f;
		}
		return points;
	}

	public CoasterSpecialInsertData GetSpecialtyPieceData()
	{
		return specialInsertData;
	}

	/// <summary>
	/// The piece's points laid at a track node: the entry on position, heading along tangent (flat).
	/// An inverted piece's file runs backwards, so it is laid facing the given tangent and its
	/// points are then read in reverse order, entry first. A piece dipping under minHeight is
	/// raised; null when it still reaches over maxHeight.
	/// </summary>
	public SplinePoint[] GetSplinePointsOffsettedToPositionAndOrientation(Vector3 position, Vector3 tangent, bool inverted, float minHeight, float maxHeight)
	{
		if (shape == null || shape.Length == 0)
		{
			return null;
		}
		tangent.y = 0f;
		if (tangent.sqrMagnitude < 1e-6f)
		{
			tangent = Vector3.forward;
		}
		Quaternion rotation = Quaternion.LookRotation(tangent.normalized, Vector3.up);

		SplinePoint[] points = new SplinePoint[shape.Length];
		for (int i = 0; i < shape.Length; i++)
		{
			int source = inverted ? shape.Length - 1 - i : i;
			points[i] = shape[source];
			points[i].position = rotation * shape[source].position;
			points[i].normal = rotation * shape[source].normal;
			points[i].size = 1f;
		}

		Vector3 offset = position - points[0].position;
		float lowest = float.MaxValue;
		float highest = float.MinValue;
		for (int i = 0; i < points.Length; i++)
		{
			points[i].position += offset;
			lowest = Mathf.Min(lowest, points[i].position.y);
			highest = Mathf.Max(highest, points[i].position.y);
		}

		if (lowest < minHeight)
		{
			float raise = minHeight - lowest;
			highest += raise;
			for (int i = 0; i < points.Length; i++)
			{
				points[i].position.y += raise;
			}
		}
		if (highest > maxHeight)
		{
			return null;
		}

		pointCount = points.Length;
		return points;
	}

	/// <summary>
	/// The world positions of the piece's points as the track holds them now; null when the piece
	/// is not on a track.
	/// </summary>
	public Vector3[] GetPointsPositionsOnEdition()
	{
		SplinePoint[] points = GetOwnPoints();
		if (points == null)
		{
			return null;
		}
		Vector3[] positions = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			positions[i] = points[i].position;
		}
		return positions;
	}

	/// <summary>
	/// Moves the whole piece so its selector sits on position.
	/// </summary>
	public void SetPosition(Vector3 position)
	{
		SplinePoint[] points = GetOwnPoints();
		if (points == null)
		{
			return;
		}
		Translate(position - GetAnchor(points));
	}

	/// <summary>
	/// Shows or hides the control nodes on the piece's points.
	/// </summary>
	public void ShowControlNodes(bool show)
	{
		controlNodesVisible = show;
		for (int i = 0; i < controlNodes.Count; i++)
		{
			if (controlNodes[i] != null)
			{
				controlNodes[i].gameObject.SetActive(show);
			}
		}
	}

	/// <summary>
	/// Mirrors the piece across the vertical plane along its entry direction, through its entry:
	/// a turn to the right becomes a turn to the left, and its banking follows.
	/// </summary>
	public void MirrorPiece(SplineComputer computer)
	{
		if (computer != null)
		{
			this.computer = computer;
		}
		SplinePoint[] all = GetAllPoints();
		if (all == null)
		{
			return;
		}
		Vector3 entry = all[startIndex].position;
		Vector3 right = Vector3.Cross(Vector3.up, GetEntryDirection(all)).normalized;
		for (int i = startIndex; i <= EndIndex; i++)
		{
			Vector3 local = all[i].position - entry;
			all[i].position = entry + local - 2f * Vector3.Dot(local, right) * right;
			all[i].normal = all[i].normal - 2f * Vector3.Dot(all[i].normal, right) * right;
		}
		ApplyPoints(all);
	}

	/// <summary>
	/// Turns the piece around the vertical axis through its selector, by degrees.
	/// </summary>
	public void Rotate(int degrees)
	{
		SplinePoint[] all = GetAllPoints();
		if (all == null || degrees == 0)
		{
			return;
		}
		Vector3 pivot = GetAnchor(GetOwnPoints());
		Quaternion rotation = Quaternion.AngleAxis(degrees, Vector3.up);
		for (int i = startIndex; i <= EndIndex; i++)
		{
			all[i].position = pivot + rotation * (all[i].position - pivot);
			all[i].normal = rotation * all[i].normal;
		}
		ApplyPoints(all);
	}

	/// <summary>
	/// Moves the whole piece by movement. A move onto missing or locked ground is refused, and one
	/// that would make the track longer than it can be is undone. Then, as for a node, a point is
	/// added between the piece and a neighbour that got too far, and a neighbour that got too
	/// close is removed (never a station point, the track's last point or another piece's point).
	/// </summary>
	public void Move(Vector3 movement, SplineComputer computer, CoasterSupportsManager supports, SpecialtyPiecesContainer pieces, ref List<Node> nodes, Action<Node> OnNodeAdded)
	{
		if (computer != null)
		{
			this.computer = computer;
		}
		SplinePoint[] own = GetOwnPoints();
		if (own == null)
		{
			return;
		}

		Vector3 target = GetAnchor(own) + movement;
		World world = ParkManager.currentParkManager.GetWorld();
		WorldBlock block = world.GetBlockAtPosition(target);
		if (block == null || block.IsLocked())
		{
			return;
		}

		Translate(movement);
		if (Mathf.CeilToInt(this.computer.CalculateLength()) > MaxTrackLength)
		{
			Translate(-movement);
			CoasterEditor.ShowCoasterEditorMaxLengthWarningMessage();
			return;
		}

		KeepNeighboursSpacing(world, supports, pieces, ref nodes, OnNodeAdded);
	}

	/// <summary>
	/// Raises or lowers the whole piece by heightChange, kept between minHeight (for its lowest
	/// point) and maxHeight (for its highest). Returns 1 when the maximum stopped it, -1 when the
	/// minimum did, 0 otherwise.
	/// </summary>
	public int ChangeHeight(float heightChange, float minHeight, float maxHeight, SplineComputer computer, CoasterSupportsManager supports, SpecialtyPiecesContainer pieces, ref List<Node> nodes, Action<Node> OnNodeAdded)
	{
		if (computer != null)
		{
			this.computer = computer;
		}
		SplinePoint[] own = GetOwnPoints();
		if (own == null)
		{
			return 0;
		}
		float lowest = float.MaxValue;
		float highest = float.MinValue;
		for (int i = 0; i < own.Length; i++)
		{
			lowest = Mathf.Min(lowest, own[i].position.y);
			highest = Mathf.Max(highest, own[i].position.y);
		}

		int limitReached = 0;
		if (highest + heightChange > maxHeight)
		{
			heightChange = maxHeight - highest;
			limitReached = 1;
		}
		else if (lowest + heightChange < minHeight)
		{
			heightChange = minHeight - lowest;
			limitReached = -1;
		}

		if (heightChange != 0f)
		{
			Move(new Vector3(0f, heightChange, 0f), this.computer, supports, pieces, ref nodes, OnNodeAdded);
		}
		return limitReached;
	}

	#region Container side

	/// <summary>
	/// Makes the selector and the control nodes, once the piece is on the track.
	/// </summary>
	public void CreateSelectionNodes(SplineComputer computer)
	{
		if (computer != null)
		{
			this.computer = computer;
		}
		if (Selector == null)
		{
			Selector = new GameObject("SpecialtyPieceSelector " + specialInsertData.identificationName);
			Selector.transform.SetParent(parent, false);
			Selector.AddComponent<MeshRenderer>();
			Selector.AddComponent<FlashingAnimation>();
		}
		if (controlNodes.Count != pointCount && placed)
		{
			DestroyControlNodes();
			for (int i = 0; i < pointCount; i++)
			{
				GameObject nodeObject = new GameObject("SpecialtyPieceNode " + i);
				nodeObject.transform.SetParent(parent, false);
				controlNodes.Add(nodeObject.AddComponent<Node>());
				nodeObject.SetActive(controlNodesVisible);
			}
		}
		ConnectControlNodes(this.computer);
	}

	public void DeleteSelectionNodes()
	{
		DestroyControlNodes();
		if (Selector != null)
		{
			UnityEngine.Object.Destroy(Selector);
			Selector = null;
		}
	}

	/// <summary>
	/// Unbinds the control nodes, so the track's points can be renumbered under them.
	/// </summary>
	public void DisconnectControlNodes()
	{
		for (int i = 0; i < controlNodes.Count; i++)
		{
			if (controlNodes[i] != null)
			{
				controlNodes[i].ClearConnections();
			}
		}
	}

	/// <summary>
	/// Binds each control node to its point again, where the point now is, and puts the selector
	/// back on the piece.
	/// </summary>
	public void ConnectControlNodes(SplineComputer computer)
	{
		if (computer != null)
		{
			this.computer = computer;
		}
		SplinePoint[] own = GetOwnPoints();
		if (own == null)
		{
			return;
		}
		for (int i = 0; i < controlNodes.Count && i < own.Length; i++)
		{
			Node node = controlNodes[i];
			if (node == null)
			{
				continue;
			}
			node.ClearConnections();
			node.transform.position = own[i].position;
			node.AddConnection(this.computer, startIndex + i);
		}
		PlaceSelector(own);
	}

	/// <summary>
	/// Moves the piece's start by delta when it starts after index from.
	/// </summary>
	public void ShiftIndexes(int from, int delta)
	{
		if (placed && startIndex > from)
		{
			startIndex += delta;
		}
	}

	#endregion

	private void DestroyControlNodes()
	{
		for (int i = 0; i < controlNodes.Count; i++)
		{
			if (controlNodes[i] != null)
			{
				controlNodes[i].ClearConnections();
				UnityEngine.Object.Destroy(controlNodes[i].gameObject);
			}
		}
		controlNodes.Clear();
	}

	private void KeepNeighboursSpacing(World world, CoasterSupportsManager supports, SpecialtyPiecesContainer pieces, ref List<Node> nodes, Action<Node> OnNodeAdded)
	{
		GameObject nodesContainer = (nodes != null && nodes.Count > 0 && nodes[0] != null && nodes[0].transform.parent != null) ? nodes[0].transform.parent.gameObject : null;
		if (nodesContainer == null)
		{
			return;
		}
		float maxBanking = 90f;
		CoasterLimitations limitations;
		if (CoasterDatabase.CoasterLimitationsDatabase.TryGetValue(specialInsertData.coasterType, out limitations))
		{
			maxBanking = limitations.maxBank;
		}

		// Before the piece.
		int previous = startIndex - 1;
		SplinePoint newPoint = new SplinePoint();
		if (previous >= 0)
		{
			if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, previous, startIndex, MaxDistanceToNeighbour, ref newPoint, maxBanking))
			{
				if (SnapToFreeBlock(world, ref newPoint))
				{
					// The insert pushes the piece one point on.
					CoasterTools.InsertNode(computer, startIndex, newPoint, supports, pieces, nodesContainer, ref nodes, OnNodeAdded, true);
				}
			}
			else if (previous >= CoasterEditor.NonEditableNodesIndex
				&& CoasterTools.GetSpecialtyPieceContainingIndex(previous, pieces) == null
				&& CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, previous, startIndex, MinDistanceToNeighbour))
			{
				CoasterTools.RemoveNode(computer, previous, supports, pieces, nodesContainer, ref nodes, true);
			}
		}

		// After the piece.
		int next = EndIndex + 1;
		int count = computer.pointCount;
		if (next < count)
		{
			newPoint = new SplinePoint();
			if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, EndIndex, next, MaxDistanceToNeighbour, ref newPoint, maxBanking))
			{
				if (SnapToFreeBlock(world, ref newPoint))
				{
					CoasterTools.InsertNode(computer, next, newPoint, supports, pieces, nodesContainer, ref nodes, OnNodeAdded, true);
				}
			}
			else if (next < count - 1
				&& CoasterTools.GetSpecialtyPieceContainingIndex(next, pieces) == null
				&& CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, EndIndex, next, MinDistanceToNeighbour))
			{
				CoasterTools.RemoveNode(computer, next, supports, pieces, nodesContainer, ref nodes, true);
			}
		}
	}

	/// <summary>
	/// Puts a new point in the middle of its coaster grid cell, keeping its height; false when
	/// the ground there is missing or locked.
	/// </summary>
	private static bool SnapToFreeBlock(World world, ref SplinePoint point)
	{
		WorldBlock block = world.GetBlockAtPosition(point.position);
		if (block == null || block.IsLocked())
		{
			return false;
		}
		Vector3 snapped = CoasterEditor.CoasterGridBlockPosition(point.position);
		snapped.y = point.position.y;
		point.position = snapped;
		return true;
	}

	private void Translate(Vector3 movement)
	{
		SplinePoint[] all = GetAllPoints();
		if (all == null)
		{
			return;
		}
		for (int i = startIndex; i <= EndIndex; i++)
		{
			all[i].position += movement;
		}
		ApplyPoints(all);
	}

	/// <summary>
	/// Writes the track's points back, with the control nodes and the selector following the
	/// piece.
	/// </summary>
	private void ApplyPoints(SplinePoint[] all)
	{
		for (int i = 0; i < controlNodes.Count; i++)
		{
			int index = startIndex + i;
			if (controlNodes[i] != null && index < all.Length)
			{
				controlNodes[i].transform.position = all[index].position;
			}
		}
		computer.SetPoints(all);
		PlaceSelector(GetOwnPoints());
	}

	private void PlaceSelector(SplinePoint[] own)
	{
		if (Selector != null && own != null && own.Length > 0)
		{
			Selector.transform.position = GetAnchor(own);
		}
	}

	private SplinePoint[] GetAllPoints()
	{
		if (!placed || computer == null || startIndex < 0)
		{
			return null;
		}
		SplinePoint[] all = computer.GetPoints();
		if (EndIndex >= all.Length)
		{
			return null;
		}
		return all;
	}

	private SplinePoint[] GetOwnPoints()
	{
		SplinePoint[] all = GetAllPoints();
		if (all == null)
		{
			return null;
		}
		SplinePoint[] own = new SplinePoint[pointCount];
		Array.Copy(all, startIndex, own, 0, pointCount);
		return own;
	}

	/// <summary>
	/// The piece's centre on the ground plan, at its entry's height.
	/// </summary>
	private static Vector3 GetAnchor(SplinePoint[] own)
	{
		Vector3 sum = Vector3.zero;
		for (int i = 0; i < own.Length; i++)
		{
			sum += own[i].position;
		}
		Vector3 anchor = sum / own.Length;
		anchor.y = own[0].position.y;
		return anchor;
	}

	/// <summary>
	/// The flat direction the track enters the piece with.
	/// </summary>
	private Vector3 GetEntryDirection(SplinePoint[] all)
	{
		Vector3 direction = Vector3.zero;
		if (startIndex + 1 < all.Length)
		{
			direction = all[startIndex + 1].position - all[startIndex].position;
			direction.y = 0f;
		}
		if (direction.sqrMagnitude < 1e-6f && startIndex > 0)
		{
			direction = all[startIndex].position - all[startIndex - 1].position;
			direction.y = 0f;
		}
		if (direction.sqrMagnitude < 1e-6f)
		{
			direction = Vector3.forward;
		}
		return direction.normalized;
	}
}
