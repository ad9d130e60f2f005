/*
 * Static helpers that keep a coaster's spline points, control nodes, specialty pieces and support
 * posts in step. InsertNode and RemoveNode rebuild the point array with one point more or one
 * fewer, shift the specialty piece indexes and rebind the nodes at or after the changed index.
 * Then they update the posts. Insertion finishes in a prefab-load callback that creates the extra
 * node. The other helpers map between nodes and point indexes, step out of specialty pieces,
 * measure segments and compute or clamp banking from normals.
 */
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using Copper;
using Evrivik.RCTM.Events;
using System.Linq;
using System;
public static class CoasterTools
{
	/// <summary>
	/// Yields the point index of the node's connection, or -1 and false when the node is null or
	/// not connected.
	/// </summary>
	public static bool GetPointIndexFromNode(Node nodecmp, out int index)
	{
		if (nodecmp != null)
		{
			var connection = nodecmp.GetConnection();
			if (connection != null)
			{
				index = connection.pointIndex;
				return true;
			}
		}
		index = -1;
		return false;
	}

	/// <summary>
	/// Linear search for the first node connected to that point; gives -1 and false when there is
	/// none.
	/// </summary>
	public static bool GetNodeIndexFromPointIndex(Node[] nodes, int pointIndex, out int nodeIndex)
	{
		for (int i = 0; i < nodes.Length; i++)
		{
			var connection = nodes[i].GetConnection();
			if (connection != null && connection.pointIndex == pointIndex)
			{
				nodeIndex = i;
				return true;
			}
		}
		nodeIndex = -1;
		return false;
	}

	/// <summary>
	/// Both StartIndex and EndIndex count as inside, and the first matching piece in the list wins.
	/// </summary>
	public static SpecialtyPiece GetSpecialtyPieceContainingIndex(int index, SpecialtyPiecesContainer pieces)
	{
		for (var i = 0; i < pieces.Pieces.Count; i++)
		{
			if (index >= pieces.Pieces[i].StartIndex && index <= pieces.Pieces[i].EndIndex)
			{
				return pieces.Pieces[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Steps past the piece that holds index, then repeats in case it lands in an adjacent piece.
	/// With a piece spanning 4–7, index 5 goes forward to 5 + (8 − 5) = 8, or backward to 5 − (1 +
	/// 1) = 3. An index outside every piece is returned unchanged.
	/// </summary>
	public static int FindIndexOutSpecialtyPieces(int index, SpecialtyPiecesContainer pieces, bool backward = false)
	{
		SpecialtyPiece piece = GetSpecialtyPieceContainingIndex(index, pieces);
		if (piece != null)
		{
			int newIndex;
			if (backward)
			{
				newIndex = index - ((index - piece.StartIndex) + 1);
			}
			else
			{
				newIndex = index + ((piece.EndIndex + 1) - index);
			}
			return FindIndexOutSpecialtyPieces(newIndex, pieces,backward);
		}
		return index;
	}

	public static Vector3 ComputeTangentVectorInNode(SplineComputer cmp,Node node)
	{
		return ComputeTangentVectorInPosition(cmp, node.transform.position);
	}

	public static Vector3 ComputeTangentVectorInPosition(SplineComputer cmp, Vector3 position)
	{
		// Projects the position onto the spline and returns the direction at that percent.
		double hintPercent = cmp.Project(position);
		return cmp.Evaluate(hintPercent).direction;
	}

	/// <summary>
	/// Returns a signed bank angle. It first estimates the pitch from forward, which gives 0 on
	/// level track, and tilts world up by that amount about the horizontal axis across forward to
	/// get the normal the track would have with no bank. The result is the angle from that normal
	/// to currentNormal. It is negative when their cross product points against forward.
	/// </summary>
	public static float ComputeAngleOfPoint(Vector3 currentNormal, Vector3 forward)
	{
		Vector3 forwardProjected = forward;
		forwardProjected.y = 0;
		float baseAngle = Vector3.Angle(Vector3.up, forward);
		float finalAngle;
		if (forward.y > 0)
		{
			finalAngle = -Vector3.Angle(forward, currentNormal);
			finalAngle = baseAngle + finalAngle;
		}
		else if (forward.y < 0)
		{
			finalAngle = baseAngle - Vector3.Angle(forward,currentNormal);
		}
		else {
			finalAngle = Vector3.Angle(forwardProjected, forward);
		}
		Vector3 axis = Vector3.Cross(forward, Vector3.up);
		axis.Normalize();
		Vector3 zeroBankNormal = Quaternion.AngleAxis(-finalAngle, axis) * Vector3.up;
		float newAngle = Vector3.Angle(zeroBankNormal, currentNormal);
		Vector3 cross = Vector3.Cross(zeroBankNormal, currentNormal);
		float dot = Vector3.Dot(cross, forward);
		if (dot < 0)
		{
			newAngle *= -1;
		}
		return newAngle;
	}


	/// <summary>
	/// Returns false when either index is out of range or the spline length between the two points
	/// is not above lengthMinToCreate. The new point sits at the midpoint of the straight chord,
	/// while its normal is sampled at percResultPos; with percents 0.2 and 0.6 and the default 0.5,
	/// that is 0.4. The normal is then made perpendicular to the chord and its bank clamped to
	/// ±maxBanking.
	/// </summary>
	public static bool CreateSplinePointIfLargerThanMin(SplineComputer cmp, int pointA, int pointB, float lengthMinToCreate, ref SplinePoint resultpoint, float maxBanking, float percResultPos = 0.5f)
	{
		SplinePoint[] pts = cmp.GetPoints();
		if (pointA > pts.Length - 1 || pointB > pts.Length - 1)
		{
			return false;
		}
		double hintPercentA = cmp.Project(pts[pointA].position);
		// The last point is taken as percent 1 instead of being projected.
		double hintPercentB = pointB == pts.Length - 1 ? 1f : cmp.Project(pts[pointB].position);
		double length = cmp.CalculateLength(hintPercentA, hintPercentB);
		if (length > lengthMinToCreate)
		{
			double segmentPosition = (hintPercentA * (1f - percResultPos)) + (percResultPos * hintPercentB);
			SplineResult res = cmp.Evaluate(segmentPosition);
			SplinePoint pointToCreate = new SplinePoint();
			pointToCreate.position = (pts[pointB].position + pts[pointA].position) / 2f;
			pointToCreate.normal = res.normal;
			pointToCreate.size = 1f;
			Vector3 forward = (pts[pointB].position - pts[pointA].position).normalized;
			// How far the normal is from perpendicular to the chord. At 80° this gives 10, and
			// rotating by −10° about normal × forward brings it to 90°.
			float newAngle = 90f - Mathf.Abs(Vector3.Angle(forward, pointToCreate.normal));
			Vector3 axis = Vector3.Cross(pointToCreate.normal, forward);
			Quaternion rot = Quaternion.AngleAxis(-newAngle, axis);
			pointToCreate.normal = rot * pointToCreate.normal;
			Vector3 projectedForward = res.direction;
			projectedForward.y = 0;
			Vector3 projectedNormal = pointToCreate.normal;
			projectedNormal.y = 0;
			// Banking is clamped only when the horizontal parts of the normal and the direction
			// are both nonzero and their angle, rounded up, is not a multiple of 180.
			if ( Mathf.CeilToInt( Vector3.Angle(projectedNormal, projectedForward))%180!=0 && projectedNormal!=Vector3.zero && projectedForward!=Vector3.zero )
			{
				newAngle = ComputeAngleOfPoint(pointToCreate.normal, forward);
				if (newAngle > maxBanking)
				{
					// With maxBanking 60, a bank of 75 is turned by −15 and a bank of −75 by +15,
					// leaving it at ±60.
					rot = Quaternion.AngleAxis(maxBanking - newAngle, forward);
					pointToCreate.normal = rot * pointToCreate.normal;
				}
				else if (newAngle < -maxBanking)
				{
					rot = Quaternion.AngleAxis(-(maxBanking - Mathf.Abs(newAngle)), forward);
					pointToCreate.normal = rot * pointToCreate.normal;
				}
			}
			resultpoint = pointToCreate;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Measures the straight-line distance, not the length along the spline. Out-of-range indexes
	/// give false.
	/// </summary>
	public static bool VerifyIfPointsDistanceIsBelowMin(SplineComputer cmp, int pointA, int pointB, float lengthMin)
	{
		SplinePoint[] pts = cmp.GetPoints();
		if (pointA > pts.Length - 1 || pointB > pts.Length - 1)
		{
			return false;
		}
		Vector3 dif = pts[pointB].position - pts[pointA].position;
		float length = dif.magnitude;
		if (length < lengthMin)
		{
			return true;
		}
		return false;
	}


	/// <summary>
	/// Carries InsertNode's state through the possibly asynchronous prefab load; it is boxed as the
	/// callback parameter.
	/// </summary>
	public struct LoadNodeParam
	{
		public SplineComputer computer;
		public int index;
		public SplinePoint newPoint;
		public CoasterSupportsManager supports;
		public SpecialtyPiecesContainer pieces;
		public GameObject nodesContainer;
		public SplinePoint[] newPoints;
		public Node[] newNodes;
		public bool movingSpecial;
		public System.Action<Node> OnNodeAdded;
	}

	/// <summary>
	/// An index past the end is clamped so the point is appended. Nodes keep their own index
	/// numbers and move onto whichever point now has that index. For points P0–P4, inserting at 2
	/// gives P0, P1, new, P2, P3, P4. The node at 2 moves onto the new point, node 3 onto P2, and
	/// so on, and the extra node created later takes index 5.
	/// </summary>
	public static void InsertNode(SplineComputer computer,int index, SplinePoint newPoint, CoasterSupportsManager supports, SpecialtyPiecesContainer pieces, GameObject nodesContainer,ref List<Node> nodes, System.Action<Node> OnNodeAdded,bool movingSpecial = false)
	{
		SplinePoint[] orPoints = computer.GetPoints();
		if (index >= orPoints.Length)
		{
			index = orPoints.Length;
		}
		SplinePoint[] newPoints = new SplinePoint[orPoints.Length + 1];
		for (var i = 0; i < newPoints.Length; i++)
		{
			if (i < index)
			{
				newPoints[i] = orPoints[i];
			}
			else
			if (i == index)
			{
				newPoints[i] = newPoint;
			}
			else
			{
				newPoints[i] = orPoints[i - 1];
			}
		}
		computer.SetPoints(newPoints);
		// Control nodes are detached before indexes change and reattached in the load callback.
		pieces.DisconnectControlNodes();
		pieces.UpdateIndexes(index - 1, 1);
		Node[] newNodes = new Node[nodes.Count + 1];
		int totalNodes = nodes.Count;
	
		for (var i = totalNodes - 1; i >= 0; i--)
		{
			int connected = nodes[i].GetConnection() == null ? 0 : 1;
			if (connected > 0)
			{
				int nodeIndex = nodes[i].GetConnection().pointIndex;
				if (nodeIndex >= index)
				{
					int indexFound = FindIndexOutSpecialtyPieces(nodeIndex, pieces, true);
					nodes[i].ClearConnections();
					// A rebound index that falls inside a specialty piece is pushed backward out
					// of it.
					nodes[i].transform.position = newPoints[indexFound].position;
					nodes[i].AddConnection(computer, indexFound);
				}
			}
			newNodes[i] = nodes[i];

            if (connected > 0)
            {
                int nodeIndex = nodes[i].GetConnection().pointIndex;
                // Rebound nodes whose point normal is not straight up have their rotation reset.
                if (nodeIndex >= index && nodes[i].GetConnection().point.normal != Vector3.up)
                {
                    newNodes[i].transform.rotation = Quaternion.identity;
                }
            }
        }
		// Fills the caller's list in place, so its last entry is still null when this returns. The
		// callback fills that slot in the array and passes the new node to OnNodeAdded.
		nodes.Clear();
		nodes.AddRange(newNodes);
		LoadNodeParam parameter = new LoadNodeParam();
		parameter.computer = computer;
		parameter.index = index;
		parameter.newPoint = newPoint;
		parameter.supports = supports;
		parameter.pieces = pieces;
		parameter.nodesContainer = nodesContainer;
		parameter.newPoints = newPoints;
		parameter.newNodes = newNodes;
		parameter.movingSpecial = movingSpecial;
        parameter.OnNodeAdded = OnNodeAdded;

        GameObject prefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + CoasterEditor.TrackNodePrefab);
        if (prefab == null)
        {
            ResourceLoader.GetPrefabFromAsset(CoasterEditor.TrackNodePrefab, parameter, OnNodePrefabLoaded);
        }
        else
        {
            OnNodePrefabLoaded(parameter, prefab);
        }
    }

    /// <summary>
    /// Does nothing when the prefab is null. On a closed spline the new node binds to the
    /// second-to-last point rather than the last. Order matters here: the node is bound before the
    /// pieces reconnect, and the posts shift only after that.
    /// </summary>
    static void OnNodePrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            LoadNodeParam parameter = (LoadNodeParam)callbackParameter;
            GameObject trackNode = GameObject.Instantiate(prefab);
            trackNode.name = "Node " + parameter.newPoints.Length;
            trackNode.transform.SetParent(parameter.nodesContainer.transform, false);
            int nodeIndexPosition = parameter.computer.isClosed ? parameter.newPoints.Length - 2 : parameter.newPoints.Length - 1;
            trackNode.transform.position = parameter.newPoints[nodeIndexPosition].position;
            trackNode.GetComponent<Node>().AddConnection(parameter.computer, nodeIndexPosition);
            parameter.newNodes[parameter.newNodes.Length - 1] = trackNode.GetComponent<Node>();
            parameter.OnNodeAdded(trackNode.GetComponent<Node>());
            parameter.pieces.ReconnectControlNodes(parameter.computer, parameter.movingSpecial);
            parameter.supports.InsertPost(parameter.index, parameter.newPoint);
            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "NodeAdded");
        }
    }

	/// <summary>
	/// Rejects indexes below CoasterEditor.NonEditableNodesIndex or above the point count. It
	/// destroys the last connected node, skipping unconnected nodes at the end, then removes the
	/// point. The remaining nodes keep their numbers and are pushed forward out of specialty
	/// pieces.
	/// </summary>
	public static void RemoveNode(SplineComputer computer, int index, CoasterSupportsManager supports, SpecialtyPiecesContainer pieces, GameObject nodesContainer, ref List<Node> nodes,bool movingSpecial = false)
	{
		SplinePoint[] orPoints = computer.GetPoints();
		if (index < CoasterEditor.NonEditableNodesIndex || index > orPoints.Length)
		{
			return;
		}
		Node lastNode = nodes[nodes.Count - 1];
		int totalNodes = nodes.Count;
		// With nodes A, B and an unconnected C, this settles on B. It is then moved to the end (A,
		// C, B) and destroyed, and the shorter array below keeps A and C.
		while (lastNode.GetConnection() == null && totalNodes > 0)
		{
			totalNodes--;
			lastNode = nodes[totalNodes - 1];
		}
		if (totalNodes == 0)
		{
			return;
		}
		lastNode.ClearConnections();
		nodes.RemoveAt(totalNodes - 1);
		nodes.Add(lastNode);
		GameObject.Destroy(lastNode.gameObject);
		SplinePoint[] newPoints = new SplinePoint[orPoints.Length - 1];
		int j = 0;
		for (int i = 0; i < orPoints.Length; i++)
		{
			if (i != index)
			{
				newPoints[j] = orPoints[i];
				j++;
			}
		}
		computer.SetPoints(newPoints);
		pieces.DisconnectControlNodes();
		pieces.UpdateIndexes(index - 1, -1);
		Node[] newNodes = new Node[nodes.Count - 1];
		for (int i = nodes.Count - 2; i >= 0; i--)
		{
			int connected = nodes[i].GetConnection() == null ? 0 : 1;
			if (connected > 0)
			{
				int nodeIndex = nodes[i].GetConnection().pointIndex;
				if (nodeIndex >= index)
				{
					int indexFound = FindIndexOutSpecialtyPieces(nodeIndex, pieces);
					nodes[i].ClearConnections();
					nodes[i].transform.position = newPoints[indexFound].position;
					nodes[i].AddConnection(computer, indexFound);
				}
			}
			newNodes[i] = nodes[i];

            if (connected > 0)
            {
                int nodeIndex = nodes[i].GetConnection().pointIndex;
                if (nodeIndex >= index && nodes[i].GetConnection().point.normal != Vector3.up)
                {
                    newNodes[i].transform.rotation = Quaternion.identity;
                }
            }

        }
		// A new list replaces the caller's, which is why nodes is passed by ref.
		nodes = newNodes.ToList();
		pieces.ReconnectControlNodes(computer, movingSpecial);
		// Posts are updated last so that they shift just as the points did.
		supports.RemovePostAndReIndex(index);
	}

	/// <summary>
	/// Extension that adds a w component, which defaults to 1.
	/// </summary>
	public static Vector4 toVector4(this Vector3 vec, float w = 1.0f)
    {
		return new Vector4(vec.x, vec.y, vec.z,w);
    }

	
}
