/*
 * Edits one selected point of a coaster track spline together with its immediate neighbours on
 * either side. A caller builds the object for a node index, then drives it with Move, ChangeHeight
 * and Rotate, which shift or twist the main node and, under OneNeighbor influence, move or twist
 * the neighbours by half as much. After every move, VerifySeparationBetweenMainNodeAndNeigbors
 * inserts spline points where gaps grew past the maximum and removes them where they fell below
 * the merge minimum, then remaps the neighbours and keeps mainNodeIndex in step with the shifted
 * list. The post (support) methods act on the posts that LocatePosts found for the currently
 * mapped nodes, so they rely on MapNodes having run since the last insertion or removal.
 */
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Events;

public class CoasterSuperNode {
    public enum InfluenceType { None, OneNeighbor} //This enum is for future use, in case we need higher levels of influence, if there is demand, more levels could be added. 
    /// <summary>
    /// None is the first enum value (0), so the checks influenceType &gt; 0 elsewhere mean
    /// OneNeighbor.
    /// </summary>
    public InfluenceType influenceType;
    /// <summary>
    /// Index into the nodes list, not the spline point index; it stays -1 when the constructor's
    /// range check fails.
    /// </summary>
    private int mainNodeIndex = -1;
    /// <summary>
    /// The neighbours are null when the adjacent list entry is absent, non-editable, or not the
    /// adjacent spline point.
    /// </summary>
    public GameObject mainNode, neighborLow1, neighborHigh1;
    /// <summary>
    /// Share of the main node's movement and twist passed on to each neighbour, so a move of (0, 4,
    /// 0) shifts each neighbour by (0, 2, 0).
    /// </summary>
    public const float InfluenceOnNeigbors1 = 0.5f;
    /// <summary>
    /// Positions captured at construction or reassignment, which ResetPosition restores; Move does
    /// not update them, and a missing neighbour stores Vector3.zero.
    /// </summary>
    Vector3 mainInitialPosition, neighborOneInitialPosition, neighborTwoInitialPosition;
    /// <summary>
    /// Filled by LocatePosts; each stays null when its node is absent or lies below
    /// NonEditableNodesIndex.
    /// </summary>
    Post mainPost, PostLow1, PostHigh1;
    CoasterSupportsManager supportsManager;
    SpecialtyPiecesContainer pieces;
    SplineComputer computer;
    CoasterNodeWidgets nodeWidgets;
    ParkEntity coasterUnderConstruction;
    GameObject NodesParent;

    /// <summary>
    /// Constructor, maps the nodes, stores their well known position.
    /// </summary>
    public CoasterSuperNode(int index, List<Node> nodes, CoasterSupportsManager supportsMng, SplineComputer computer, GameObject Nodes, SpecialtyPiecesContainer pieces, InfluenceType influenceType, ParkEntity coasterUnderConstruction) {
        // Only indexes from NonEditableNodesIndex up to nodes.Count - 1 set anything up; otherwise
        // every field keeps its default and mainNode stays null.
        if (index >= CoasterEditor.NonEditableNodesIndex && index < nodes.Count) {
            this.coasterUnderConstruction = coasterUnderConstruction;

            this.mainNodeIndex = index;
            this.NodesParent = Nodes;
            this.pieces = pieces;
            this.supportsManager = supportsMng;
            this.computer = computer;
            // MapNodes must run before the initial positions are read, because it is what assigns
            // mainNode and the neighbours.
            MapNodes(nodes);
            mainInitialPosition = mainNode.transform.position;
            neighborOneInitialPosition = neighborLow1 == null ? Vector3.zero : neighborLow1.transform.position;
            neighborTwoInitialPosition = neighborHigh1 == null ? Vector3.zero : neighborHigh1.transform.position;
            this.influenceType = influenceType;
            // MapNodes has already started this highlight; the call is repeated here with the same
            // effect intended.
            mainNode.GetComponent<FlashingAnimation>().StartHighlightAnimation();
        }
    }

    /// <summary>
    /// Reassigns the supernode to match the current selected partent
    /// </summary>
    public void ReassignSuperNode(int index, List<Node> nodes) {
        SplinePoint[] points = computer.GetPoints();
        // Only the upper bound is checked, unlike the constructor, so the caller must keep index
        // at or above NonEditableNodesIndex.
        if (index < nodes.Count) {
            // The outgoing main node's highlight is stopped before remapping so that only the new
            // main node keeps flashing.
            mainNode.GetComponent<FlashingAnimation>().StopHighlightAnimation();
            this.mainNodeIndex = index;
            MapNodes(nodes);
            this.mainInitialPosition = mainNode.transform.position;
            neighborOneInitialPosition = neighborLow1 == null ? Vector3.zero : neighborLow1.transform.position;
            neighborTwoInitialPosition = neighborHigh1 == null ? Vector3.zero : neighborHigh1.transform.position;
            mainNode.GetComponent<FlashingAnimation>().StartHighlightAnimation();
            // Widgets that were attached earlier are pointed at the new main node so their
            // feedback follows the selection.
            if (nodeWidgets != null)
                nodeWidgets.SetNodeToFollow(mainNode.gameObject);
        }

    }

    /// <summary>
    /// Maps all the louse nodes surrounding it to the main node.
    /// </summary>
    protected void MapNodes(List<Node> nodes) {

        // Null on the very first mapping, when there is no previous main node to un-highlight.
        if (mainNode != null)
            mainNode.GetComponent<FlashingAnimation>().StopHighlightAnimation();
        mainNode = nodes[mainNodeIndex].gameObject;
        mainNode.GetComponent<FlashingAnimation>().StartHighlightAnimation();
        // The low neighbour is only considered when it lies at or above the first editable index.
        Node neighborLow1Light = mainNodeIndex - 1 < CoasterEditor.NonEditableNodesIndex ? null : nodes[mainNodeIndex - 1];
        // The last entry of the list is never taken as a high neighbour: with 10 nodes and
        // mainNodeIndex 8, 9 >= 9 gives null.
        Node neighborHigh1Light = mainNodeIndex + 1 >= nodes.Count - 1 ? null : nodes[mainNodeIndex + 1];
        // List neighbours are compared by the spline point index of their connection, since
        // adjacent list entries need not be adjacent spline points.
        int mainNodeIndexVisual = nodes[mainNodeIndex].GetConnection().pointIndex,
        lowNeighborIndexVisual = neighborLow1Light == null ? -1 : neighborLow1Light.GetConnection().pointIndex,
        highNeighborIndexVisual = neighborHigh1Light == null ? -1 : neighborHigh1Light.GetConnection().pointIndex;
        // A low candidate is kept only if its point index is exactly one below the main node's;
        // for example, main at point 7 and candidate at point 5 gives null.
        neighborLow1 = lowNeighborIndexVisual != mainNodeIndexVisual - 1 ? null : neighborLow1Light.gameObject;
        neighborHigh1 = highNeighborIndexVisual != mainNodeIndexVisual + 1 ? null : neighborHigh1Light.gameObject;

        // Posts are looked up again on every remap, so the post fields always match the newly
        // mapped nodes.
        LocatePosts();
    }

    /// <summary>
    /// Resets the visual representation of the nodes back to where it was before moving.
    /// </summary>
    public void ResetPosition() {

        // Only positions are restored; spline points inserted or removed by Move since the last
        // capture remain.
        this.mainNode.transform.position = mainInitialPosition;
        if (influenceType > 0) {
            if (neighborLow1 != null) {
                this.neighborLow1.transform.position = neighborOneInitialPosition;
            }
            if (neighborHigh1 != null) {
                this.neighborHigh1.transform.position = neighborTwoInitialPosition;
            }
        }
    }

    /// <summary>
    /// Handles the addition and removal of points in function of the neighbor retriction.
    /// </summary>
    public void Move(Vector3 direction, float minHeightAllowed, float maxHeightAllowed, ref List<Node> nodes, System.Action<Node> OnNodeAdded, float maxBanking) {

        // Saved so the move can be undone when the track becomes too long or a merge is impossible
        // at a fixed end.
        Vector3 mainPreviousPosition = this.mainNode.transform.position;
        World world = ParkManager.currentParkManager.GetWorld();
        // The target is tested before anything moves; a null or locked world block rejects the
        // whole move, neighbours included.
        WorldBlock block = world.GetBlockAtPosition(mainPreviousPosition + direction);
        if (block == null || block.IsLocked()) {
            return;
        }

        // The main node is applied in full while neighbours get half; the main node's height is
        // not clamped here, which ChangeHeight does before calling.
        this.mainNode.transform.position = mainNode.transform.position + direction;
        //Check if length is larger than maximum
        int currentCoasterLength = Mathf.CeilToInt(computer.CalculateLength(0.0, 1.0, 1.0)); // The current track length
        // Lengths are rounded up, so a measured 2000.2 becomes 2001 and the move is undone.
        const int maxCoasterPhysRep = 2000; // The maximum track length as the physics engine sets it
        if (currentCoasterLength > maxCoasterPhysRep) {
            this.mainNode.transform.position = mainPreviousPosition;
			CoasterEditor.ShowCoasterEditorMaxLengthWarningMessage();
            return;
        }

        // Check if we're near the coaster max length
        if (currentCoasterLength > coasterUnderConstruction.construction.GetBrick<CoasterBrick>().MaxLength)
        {
			// Unlike the hard limit above, exceeding the ride's MaxLength only warns and keeps the
			// move.
			CoasterEditor.ShowMaxLengthWarningMessage();
        }

        //If influence one neighbor, update and check for neighbors position.
        if (influenceType > 0) {

            //Checks that the change is valid, it should be within the parent and child coaster heigths.
            if(neighborLow1 != null) {
                // The neighbour first gets half of the offset, then its height alone is clamped; x
                // and z keep the full half offset.
                neighborLow1.transform.position += InfluenceOnNeigbors1 * direction;
                // For example, a neighbour at y 9 moved by +2 with a maximum of 10 ends at 10.
                neighborLow1.transform.position = CheckHeightLimitForNeighbor(neighborLow1.transform.position, minHeightAllowed, maxHeightAllowed);
            }
            if(neighborHigh1 != null) {
                neighborHigh1.transform.position += InfluenceOnNeigbors1 * direction;
                neighborHigh1.transform.position = CheckHeightLimitForNeighbor(neighborHigh1.transform.position, minHeightAllowed, maxHeightAllowed);
            }
        }
        // Runs whatever the influence type; the neighbour-of-neighbour checks inside are gated on
        // OneNeighbor.
        VerifySeparationBetweenMainNodeAndNeigbors(world, mainPreviousPosition, ref nodes, OnNodeAdded, maxBanking);
    }

    /// <summary>
    /// Checks for a height limit against the neighbor, if in violation it clamps the height to that limit.
    /// </summary>
    private Vector3 CheckHeightLimitForNeighbor(Vector3 neighbor, float minHeightAllowed, float maxHeightAllowed) {
        // Clamps only y and returns a copy; a value exactly at a limit is left unchanged.
        Vector3 neighborResult = neighbor;
        if (neighbor.y > maxHeightAllowed) {
            neighborResult.y = maxHeightAllowed;
        }
        else if(neighbor.y < minHeightAllowed) {
            neighborResult.y = minHeightAllowed;
        }
        return neighborResult;
    }

    /// <summary>
    /// Verifies and adds/removes points if nodes are too close to each other or too far from each other.
    /// </summary>
    protected void VerifySeparationBetweenMainNodeAndNeigbors(World world, Vector3 previousPosition, ref List<Node> nodes, System.Action<Node> OnNodeAdded, float maxBanking) {

        // Spline point indexes, not list indexes; 2High1/2Low1 are the adjacent points and
        // 3High1/3Low1 are two away.
        int indexNodeMain = mainNode.GetComponent<Node>().GetConnection().pointIndex;
        int indexNode2Low1 = indexNodeMain - 1;
        int indexNode2High1 = indexNodeMain + 1;

        int indexNode3Low1 = indexNodeMain - 2;
        int indexNode3High1 = indexNodeMain + 2;
        SplinePoint fakeNodeLow, fakeNodeHigh;
        // Both candidates start as the same default point; each is overwritten by
        // CreateSplinePointIfLargerThanMin before being inserted.
        fakeNodeLow = fakeNodeHigh = new SplinePoint();
        // This snapshot is taken before any insertion or removal, and the fixed-end branches below
        // read positions from it.
        SplinePoint[] points = computer.GetPoints();
        // Roughly 3.33 units; a snapped new point closer than this horizontally to the main node
        // is pushed farther away.
        const float minimumDistanceBetweenWorldBlocks = (60f / 18f);
        //Check if 3 node from main is inside the minimum distance
        if (influenceType == InfluenceType.OneNeighbor) {
            // Checked first: the gap between the high neighbour and the next point, which the
            // neighbour's half move may have stretched; a true result means a new point was
            // computed for the gap.
            if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, indexNode2High1, indexNode3High1, CoasterEditor.MaxDistanceBetweenNodes, ref fakeNodeHigh, maxBanking, InfluenceOnNeigbors1)) {
                WorldBlock blockNodeHighNode2 = world.GetBlockAtPosition(fakeNodeHigh.position);
                if (blockNodeHighNode2 != null) {
                    if (!blockNodeHighNode2.IsLocked()) {
                        // The new point is snapped to the grid in x and z, but keeps the computed
                        // height.
                        Vector3 block = CoasterEditor.CoasterGridBlockPosition(fakeNodeHigh.position);
                        block.y = fakeNodeHigh.position.y;
                        fakeNodeHigh.position = block;
                        CoasterTools.InsertNode(computer, indexNode3High1, fakeNodeHigh, supportsManager, pieces, NodesParent, ref nodes, OnNodeAdded);
                    }
                }
            }
            else if (CoasterTools.GetSpecialtyPieceContainingIndex(indexNode3High1, pieces) == null && CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, indexNode2High1,  indexNode3High1, CoasterEditor.MinDistanceToMergeNodes)) {
                // At or past the last spline point nothing can be removed, so instead the main
                // node is put back if this move brought it closer to that end point.
                if (indexNode3High1 >= points.Length - 1) {
                    Vector3 distance = points[indexNode3High1].position - this.mainNode.transform.position;
                    if(distance.sqrMagnitude < (points[indexNode3High1].position - previousPosition).sqrMagnitude) {
                        this.mainNode.transform.position = previousPosition;
                    }
                }
                else {
                    // Removing a point above the main node does not shift the main node's list
                    // index, so no index update is needed.
                    CoasterTools.RemoveNode(computer, indexNode3High1, supportsManager, pieces, NodesParent, ref nodes);
                }
            }
        }
        //Check if high 2 node is inside the minimum distance
        if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, indexNodeMain, indexNode2High1, CoasterEditor.MaxDistanceBetweenNodes, ref fakeNodeHigh, maxBanking, InfluenceOnNeigbors1)) {
            WorldBlock blockNodeHighMain = world.GetBlockAtPosition(fakeNodeHigh.position);
            if (blockNodeHighMain != null) {
                if (!blockNodeHighMain.IsLocked()) {
                    // Flattened distance to the main node decides whether the snapped cell landed
                    // too close horizontally.
                    Vector3 block = CoasterEditor.CoasterGridBlockPosition(fakeNodeHigh.position);
                    Vector3 mainPositionFlat = mainNode.transform.position;
                    Vector3 blockFlat = block;
                    mainPositionFlat.y = 0f;
                    blockFlat.y = 0f;
                    float distanceTest = Vector3.Distance(mainPositionFlat, blockFlat);

                    // Previous fake node position refer to different grid block, so we force it to maintain the previous one
                    // This bug happens when we move a fake node under pressure to a different grid block
                    if (distanceTest < minimumDistanceBetweenWorldBlocks)
                    {
                        // Shifting the candidate forward along the spline by the minimum distance
                        // before snapping again moves it away from the main node's block.
                        Vector3 normalOffset = GetSplineDirection(computer, indexNodeMain, indexNode2High1) * minimumDistanceBetweenWorldBlocks;
                        block = CoasterEditor.CoasterGridBlockPosition(fakeNodeHigh.position + normalOffset);
                    }

                    // The height is put back after the x/z snap, as with every insertion here.
                    block.y = fakeNodeHigh.position.y;
                    fakeNodeHigh.position = block;
                    // Inserting at the high neighbour's index places the new point between the
                    // main node and its old high neighbour, which is why the neighbours are
                    // remapped next.
                    CoasterTools.InsertNode(computer, indexNode2High1, fakeNodeHigh, supportsManager, pieces, NodesParent, ref nodes, OnNodeAdded);
                    MapNodes(nodes);
                }
            }
        }
        else if (CoasterTools.GetSpecialtyPieceContainingIndex(indexNode2High1, pieces) == null && CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, indexNodeMain, indexNode2High1, CoasterEditor.MinDistanceToMergeNodes)) {
            // Same fixed-end rule as above: the last point is never merged away, and the move is
            // undone if it closed the gap.
            if (indexNode2High1 >= points.Length - 1) {
                Vector3 distance = points[indexNode2High1].position - this.mainNode.transform.position;
                if (distance.sqrMagnitude < (points[indexNode2High1].position - previousPosition).sqrMagnitude) {
                    this.mainNode.transform.position = previousPosition;
                }
            }
            else {
                // The main node keeps its list index, but its high neighbour changes, so MapNodes
                // runs again.
                CoasterTools.RemoveNode(computer, indexNode2High1, supportsManager, pieces, NodesParent, ref nodes);
                MapNodes(nodes);
            }
        }
        //Check if low 2 node is inside the minimum distance
        if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, indexNode2Low1, indexNodeMain, CoasterEditor.MaxDistanceBetweenNodes, ref fakeNodeLow, maxBanking, InfluenceOnNeigbors1)) {
            // The low side repeats the high-side logic, but with the gap between the low neighbour
            // and the main node.
            WorldBlock blockNodeLowMain = world.GetBlockAtPosition(fakeNodeLow.position);
            if (blockNodeLowMain != null) {
                if (!blockNodeLowMain.IsLocked()) {
                    Vector3 block = CoasterEditor.CoasterGridBlockPosition(fakeNodeLow.position);
                    Vector3 mainPositionFlat = mainNode.transform.position;
                    Vector3 blockFlat = block;
                    mainPositionFlat.y = 0f;
                    blockFlat.y = 0f;
                    float distanceTest = Vector3.Distance(mainPositionFlat, blockFlat);


                    // Previous fake node position refer to different grid block, so we force it to maintain the previous one
                    // This bug happens when we move a fake node under pressure to a different grid block
                    if (distanceTest < minimumDistanceBetweenWorldBlocks)
                    {
                        // The offset is subtracted here so the candidate moves backward along the
                        // spline, away from the main node.
                        Vector3 normalOffset = GetSplineDirection(computer, indexNode2Low1, indexNodeMain) * minimumDistanceBetweenWorldBlocks;
                        block = CoasterEditor.CoasterGridBlockPosition(fakeNodeLow.position - normalOffset);                        
                    }

                    block.y = fakeNodeLow.position.y;
                    fakeNodeLow.position = block;
                    // Inserting at the main node's own index pushes the main node one place up.
                    CoasterTools.InsertNode(computer, indexNodeMain, fakeNodeLow, supportsManager, pieces, NodesParent, ref nodes, OnNodeAdded);
                    // Keeps mainNodeIndex pointing at the same node after the shift; without it
                    // MapNodes would select the new point.
                    mainNodeIndex++;

                    MapNodes(nodes);
                    if (nodeWidgets != null)
                        nodeWidgets.SetNodeToFollow(mainNode.gameObject);
                }
            }
        }
        else if (CoasterTools.GetSpecialtyPieceContainingIndex(indexNode2Low1, pieces) == null && CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, indexNode2Low1, indexNodeMain, CoasterEditor.MinDistanceToMergeNodes)) {
            // Points below NonEditableNodesIndex are never removed; the move may be reverted
            // instead.
            if (indexNode2Low1 < CoasterEditor.NonEditableNodesIndex) {
                Vector3 distance = points[indexNode2Low1].position - this.mainNode.transform.position;
                if (distance.sqrMagnitude < (points[indexNode2Low1].position - previousPosition).sqrMagnitude) {
                    this.mainNode.transform.position = previousPosition;
                }
            }
            else {
                CoasterTools.RemoveNode(computer, indexNode2Low1, supportsManager, pieces, NodesParent, ref nodes);
                // Removing a point below the main node shifts it down one list place.
                mainNodeIndex--;
                MapNodes(nodes);
                if (nodeWidgets != null)
                    nodeWidgets.SetNodeToFollow(mainNode.gameObject);
            }
        }
        //Check if low 3 node is inside the minimum distance
        if (influenceType == InfluenceType.OneNeighbor) {
            // Both indexes are recomputed from mainNodeIndex so that any shift from the insertions
            // or removals above is included.
            indexNode2Low1 = mainNodeIndex - 1;
            indexNode3Low1 = mainNodeIndex - 2;
            // Checks the gap between the low neighbour and the point before it, mirroring the
            // first high-side check.
            if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, indexNode3Low1, indexNode2Low1, CoasterEditor.MaxDistanceBetweenNodes, ref fakeNodeLow, maxBanking, InfluenceOnNeigbors1)) {
                WorldBlock blockNodeLowNode2 = world.GetBlockAtPosition(fakeNodeLow.position);
                if (blockNodeLowNode2 != null) {
                    if (!blockNodeLowNode2.IsLocked()) {
                        Vector3 block = CoasterEditor.CoasterGridBlockPosition(fakeNodeLow.position);
                        block.y = fakeNodeLow.position.y;
                        fakeNodeLow.position = block;
                        CoasterTools.InsertNode(computer, indexNode2Low1, fakeNodeLow, supportsManager, pieces, NodesParent, ref nodes, OnNodeAdded);
                        // This insertion sits below the main node, so its list index rises by one.
                        mainNodeIndex++;
                        MapNodes(nodes);
                        if (nodeWidgets != null)
                            nodeWidgets.SetNodeToFollow(mainNode.gameObject);
                    }
                }
            }
            else if (CoasterTools.GetSpecialtyPieceContainingIndex(indexNode3Low1, pieces) == null && CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, indexNode3Low1, indexNode2Low1, CoasterEditor.MinDistanceToMergeNodes)) {
                // A non-editable point cannot be merged; the main node's move may be undone
                // instead.
                if (indexNode3Low1 < CoasterEditor.NonEditableNodesIndex) {
                    Vector3 distance = points[indexNode3Low1].position - this.mainNode.transform.position;
                    if (distance.sqrMagnitude < (points[indexNode3Low1].position - previousPosition).sqrMagnitude) {
                        this.mainNode.transform.position = previousPosition;
                    }
                }
                else {
                    // Removal below the main node lowers its index by one, followed by a remap
                    // and, when widgets are attached, retargeting them.
                    CoasterTools.RemoveNode(computer, indexNode3Low1, supportsManager, pieces, NodesParent, ref nodes);
                    mainNodeIndex--;
                    MapNodes(nodes);
                    if (nodeWidgets != null)
                        nodeWidgets.SetNodeToFollow(mainNode.gameObject);
                }
            }
        }
        // After all insertions and removals, the main node's twist angle is recomputed from its
        // point's normal and the spline tangent at that position.
        SplinePoint point = nodes[mainNodeIndex].GetConnection().point;
        mainNode.GetComponent<Node>().InitializeTwistAngle(CoasterTools.ComputeAngleOfPoint(point.normal, CoasterTools.ComputeTangentVectorInPosition(computer, point.position)));
    }

    /// <summary>
    /// Returns the spline direction halfway between two points: each is projected to a spline
    /// percent and the average is evaluated, so projections 0.2 and 0.4 give the direction at 0.3.
    /// </summary>
    private Vector3 GetSplineDirection(SplineComputer curSplineComp, int indexA, int indexB)
    {
        SplineComputer computer = curSplineComp;
        SplinePoint[] points = computer.GetPoints();

        double projectionA = computer.Project(points[indexA].position);
        double projectionB = computer.Project(points[indexB].position);

        double projectionMiddle = ((0.5 * projectionA) + (0.5 * projectionB));
        SplineResult result = computer.Evaluate(projectionMiddle);

        return result.direction;
    }

    /// <summary>
    /// Locates the posts attached to the nodes.
    /// </summary>
    public void LocatePosts() {

        // All three are cleared first so a node that lost its post, or a neighbour that vanished,
        // leaves no old reference behind.
        PostLow1 = null;
        PostHigh1 = null;
        mainPost = null;
        int pointIndex;
        // Posts are looked up only for editable points, so nodes below NonEditableNodesIndex never
        // get one.
        if (CoasterTools.GetPointIndexFromNode(mainNode.GetComponent<Node>(), out pointIndex) && pointIndex >= CoasterEditor.NonEditableNodesIndex) {
            mainPost = supportsManager.FindPostByPointIndex(pointIndex);
        }

        // PostLow1 and PostHigh1 can only be set when their neighbour exists, which the update
        // methods below rely on.
        if(neighborLow1 != null) {
            if (CoasterTools.GetPointIndexFromNode(neighborLow1.GetComponent<Node>(), out pointIndex) && pointIndex >= CoasterEditor.NonEditableNodesIndex) {
                PostLow1 = supportsManager.FindPostByPointIndex(pointIndex);
            }
        }
        if(neighborHigh1 != null) {
            if (CoasterTools.GetPointIndexFromNode(neighborHigh1.GetComponent<Node>(), out pointIndex) && pointIndex >= CoasterEditor.NonEditableNodesIndex) {
                PostHigh1 = supportsManager.FindPostByPointIndex(pointIndex);
            }
        }
    }

    /// <summary>
    /// Updates the position of the posts attached to the nodes.
    /// </summary>
    public void UpdatePostsPosition() {
        // Moves each post to its node's position; neighbour posts follow only under OneNeighbor
        // influence.
        if (mainPost != null)
            mainPost.UpdatePosition(mainNode.transform.position);

        if (influenceType > 0) {
            if(PostLow1 != null) {
                PostLow1.UpdatePosition(neighborLow1.transform.position);
            }
            if(PostHigh1 != null) {
                PostHigh1.UpdatePosition(neighborHigh1.transform.position);
            }
        }

    }

    /// <summary>
    /// Updates the height of the posts attached to the nodes.
    /// </summary>
    public void UpdatePostsHeight() {
        // Only the vertical extent of each post is adjusted, from its node's y coordinate.
        if (mainPost != null)
            mainPost.UpdateHeight(mainNode.transform.position.y);
        if (influenceType > 0) {
            if(PostLow1 != null) {
                PostLow1.UpdateHeight(neighborLow1.transform.position.y);
            }
            if(PostHigh1 != null) {
                PostHigh1.UpdateHeight(neighborHigh1.transform.position.y);
            }
        }
    }

    /// <summary>
    /// Updates the type of the posts in execution of the angle attached to the nodes.
    /// </summary>
    public void UpdatePostsType() {
        // Each post's type is chosen from the bank angle between its point's normal and the
        // tangent at its node.
        if (mainPost != null) {
            Node node = mainNode.GetComponent<Node>();
            int pointIndex = node.GetConnection().pointIndex;
            Vector3 tangentVector = CoasterTools.ComputeTangentVectorInNode(computer, node);
            SplinePoint point = computer.GetPoint(pointIndex);
            float angle = CoasterTools.ComputeAngleOfPoint(point.normal, tangentVector);
            mainPost.UpdateTypeOfPost(angle, tangentVector);
        }

        // Neighbour posts are re-typed only under OneNeighbor, the same gate used by the other
        // post methods.
        if (influenceType > 0) {
            if(PostLow1 != null) {
                Node node = neighborLow1.GetComponent<Node>();
                int pointIndex = node.GetConnection().pointIndex;
                Vector3 tangentVector = CoasterTools.ComputeTangentVectorInNode(computer, node);
                SplinePoint point = computer.GetPoint(pointIndex);
                float angle = CoasterTools.ComputeAngleOfPoint(point.normal, tangentVector);
                PostLow1.UpdateTypeOfPost(angle, tangentVector);
            }
            if(PostHigh1 != null) {
                Node node = neighborHigh1.GetComponent<Node>();
                int pointIndex = node.GetConnection().pointIndex;
                Vector3 tangentVector = CoasterTools.ComputeTangentVectorInNode(computer, node);
                float angle = CoasterTools.ComputeAngleOfPoint(computer.GetPoint(pointIndex).normal, tangentVector);
                PostHigh1.UpdateTypeOfPost(angle, tangentVector);
            }
        }

    }

    /// <summary>
    /// Makes sure the posts position doesn't collide with spoecial pieces or intersections.
    /// </summary>
    public void ValidatePostsPositions() {
        // A post is shown or hidden through a coroutine, depending on whether CanPlacePost accepts
        // its node's position.
        if (mainPost != null) {
            if (supportsManager.CanPlacePost(mainNode.transform.position)) {
                Copper.Utils.CoroutineRunner.RunCoroutine(mainPost.SetActive(true));
            }
            else {
                Copper.Utils.CoroutineRunner.RunCoroutine(mainPost.SetActive(false));
            }
        }
        if (influenceType > 0) {
            if(PostLow1 != null) {
                if (supportsManager.CanPlacePost(neighborLow1.transform.position)) {
                    Copper.Utils.CoroutineRunner.RunCoroutine(PostLow1.SetActive(true));
                }
                else {
                    Copper.Utils.CoroutineRunner.RunCoroutine(PostLow1.SetActive(false));
                }
                // Neighbour posts also get their height refreshed here, but the main post does
                // not.
                PostLow1.UpdateHeight(neighborLow1.transform.position.y);
            }
            if(PostHigh1 != null) {
                if (supportsManager.CanPlacePost(neighborHigh1.transform.position)) {
                    Copper.Utils.CoroutineRunner.RunCoroutine(PostHigh1.SetActive(true));
                }
                else {
                    Copper.Utils.CoroutineRunner.RunCoroutine(PostHigh1.SetActive(false));
                }
                PostHigh1.UpdateHeight(neighborHigh1.transform.position.y);
            }
        }
    }

    /// <summary>
    /// Destroys the main post if the user has selected a special part during the grow or resize process.
    /// </summary>
    public void DestroyMainPost() {
        // mainPost keeps its reference after removal until LocatePosts runs again.
        if (mainPost != null) {
            supportsManager.RemovePost(mainPost);
        }
    }

    /// <summary>
    /// Makes sure the node locations actually aligns with a grid position.
    /// </summary>
    public void snapNodes() {

        // Snaps x and z to the coaster grid but keeps each node's exact height.
        if (mainNode != null) {
            Vector3 block = CoasterEditor.CoasterGridBlockPosition(mainNode.transform.position);
            block.y = mainNode.transform.position.y;
            mainNode.transform.position = block;
        }
        // Neighbours are snapped only when they take part in moves, meaning under OneNeighbor.
        if (influenceType > 0) {
            if (neighborLow1 != null) {
                Vector3 block = CoasterEditor.CoasterGridBlockPosition(neighborLow1.transform.position);
                block.y = neighborLow1.transform.position.y;
                neighborLow1.transform.position = block;
            }
            if (neighborHigh1 != null) {
                Vector3 block = CoasterEditor.CoasterGridBlockPosition(neighborHigh1.transform.position);
                block.y = neighborHigh1.transform.position.y;
                neighborHigh1.transform.position = block;
            }
        }
    }

    /// <summary>
    /// Handles to rotation interaction between the two selected supernodes.
    /// </summary>
    public int Rotate(float rotationToDo, float maxBankingAngle) {
        // The same totalAngle variable is passed by reference to every TwistNode call in turn.
        float totalAngle = 0f;
        int twist = 0;
        if (mainNode != null) {
            Node node = mainNode.GetComponent<Node>();
            Vector3 tangentVector = CoasterTools.ComputeTangentVectorInNode(computer, node);
            // TwistNode receives the full requested rotation and the banking limit, and the
            // transform is then turned by the resulting totalAngle about the tangent.
            twist = node.TwistNode(rotationToDo, maxBankingAngle, ref totalAngle);
            Quaternion rotation = Quaternion.AngleAxis(totalAngle, tangentVector);
            mainNode.transform.rotation = mainNode.transform.rotation * rotation;
        }
        if (influenceType > 0) {

            // The low neighbour twists only if the main node ended with a non-zero totalAngle, and
            // it asks for half the rotation.
            if (totalAngle != 0f && neighborLow1 != null)
            {
                Node node = neighborLow1.GetComponent<Node>();
                Vector3 tangentVector = CoasterTools.ComputeTangentVectorInNode(computer, node);
                twist = node.TwistNode(rotationToDo * 0.5f, maxBankingAngle, ref totalAngle);
                Quaternion rotation = Quaternion.AngleAxis(totalAngle, tangentVector);
                neighborLow1.transform.rotation = neighborLow1.transform.rotation * rotation;
            }
            // Gated on twist, which holds the low neighbour's result if it twisted and the main
            // node's otherwise.
            if (twist != 0 && neighborHigh1 != null)
            {
                Node node = neighborHigh1.GetComponent<Node>();
                Vector3 tangentVector = CoasterTools.ComputeTangentVectorInNode(computer, node);
                twist = node.TwistNode(rotationToDo * 0.5f, maxBankingAngle, ref totalAngle);
                Quaternion rotation = Quaternion.AngleAxis(totalAngle, tangentVector);
                neighborHigh1.transform.rotation = neighborHigh1.transform.rotation * rotation;
            }
        }
        // The tutorial event is sent on every call, even when no node could twist.
        EventSystem.Dispatch(TutorialEvent.Tutorial, "BankingChanged");
        return twist;
    }

    /// <summary>
    /// Changes flat node heigth, use in the banked method nad resize for children.
    /// </summary>
    public int ChangeHeight(float heightToChange, float minHeightAllowed, float maxHeightAllowed, ref List<Node> nodes, System.Action<Node> OnNodeAdded, float maxBanking) {
        // The result reports clamping: -1 means the minimum was reached, 1 the maximum and 0 no
        // clamp.
        int returnValue = 0;
        float currentHeight = this.mainNode.transform.position.y;
        float auxHeight = heightToChange;
        // For example, height 8, change -10 and minimum 0 gives auxHeight -8 and result -1.
        if (currentHeight + heightToChange < minHeightAllowed) {
            auxHeight = minHeightAllowed - currentHeight;
            returnValue = -1;
        }
        else if (currentHeight + heightToChange > maxHeightAllowed) {
            // For example, height 8, change +5 and maximum 10 gives auxHeight 2 and result 1.
            auxHeight = maxHeightAllowed - currentHeight;
            returnValue = 1;
        }

        //Validate distance from neighbor
        Move(new Vector3(0f, auxHeight, 0f), minHeightAllowed, maxHeightAllowed, ref nodes, OnNodeAdded, maxBanking);
        // Move may still reject the step (locked block or length limit); the return value reflects
        // only the height clamp.
        EventSystem.Dispatch(TutorialEvent.Tutorial, "HeightChanged");
        return returnValue;
    }

    /// <summary>
    /// Adds a reference to the widgets used to gain feedback about the parent and children node.
    /// </summary>
    public void AttachWidgets(CoasterNodeWidgets widgets) {
        // Widgets are stored only when a main node exists, so a super node whose constructor check
        // failed never keeps them.
        if (mainNode != null) {
            this.nodeWidgets = widgets;
            nodeWidgets.SetNodeToFollow(mainNode.gameObject);
        }
    }


}
