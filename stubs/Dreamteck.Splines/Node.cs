// Stand-in for the game's customised Dreamteck.Splines.Node: a transform bound to spline points that drags them along, with a bank (twist) angle.
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class Node : MonoBehaviour
    {
        public class Connection
        {
            private readonly SplineComputer splineComputer;
            private readonly int index;

            internal Connection(SplineComputer computer, int pointIndex)
            {
                splineComputer = computer;
                index = pointIndex;
            }

            public SplineComputer computer
            {
                get { return splineComputer; }
            }

            public int pointIndex
            {
                get { return index; }
            }

            // The connected point as the computer holds it now, in world space.
            public SplinePoint point
            {
                get { return splineComputer.GetPoint(index); }
            }

            internal bool IsValid
            {
                get { return splineComputer != null && index >= 0 && index < splineComputer.pointCount; }
            }
        }

        private readonly List<Connection> connections = new List<Connection>();
        private Vector3 lastPosition;
        private float twistAngle;

        // Bank of the connected point in degrees, as the twist edits it.
        public float TwistAngle
        {
            get { return twistAngle; }
            set { twistAngle = value; }
        }

        // Sets the bank the node starts from, measured from its point's normal.
        public void InitializeTwistAngle(float angle)
        {
            twistAngle = angle;
        }

        /// <summary>
        /// Binds the node to a point of the computer. The point moves to the node, and follows it
        /// whenever the node's transform moves.
        /// </summary>
        public void AddConnection(SplineComputer computer, int pointIndex)
        {
            if (computer == null)
            {
                return;
            }
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].computer == computer && connections[i].pointIndex == pointIndex)
                {
                    return;
                }
            }
            connections.Add(new Connection(computer, pointIndex));
            computer.AddNode(this);
            lastPosition = transform.position;
            computer.SetPointPositionFromNode(pointIndex, lastPosition);
        }

        public void RemoveConnection(SplineComputer computer, int pointIndex)
        {
            for (int i = connections.Count - 1; i >= 0; i--)
            {
                if (connections[i].computer == computer && connections[i].pointIndex == pointIndex)
                {
                    connections.RemoveAt(i);
                }
            }
            if (computer != null && !IsConnectedTo(computer))
            {
                computer.RemoveNode(this);
            }
        }

        public void ClearConnections()
        {
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].computer != null)
                {
                    connections[i].computer.RemoveNode(this);
                }
            }
            connections.Clear();
        }

        // The node's (first) connection, or null when it is bound to nothing that still exists.
        public Connection GetConnection()
        {
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].computer != null)
                {
                    return connections[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Banks the connected point by rotation degrees around the track direction, keeping the
        /// total bank within maxBank either way. totalAngle receives the turn actually applied.
        /// Returns 1 or -1 when the limit stopped the twist, 0 otherwise.
        /// </summary>
        public int TwistNode(float rotation, float maxBank, ref float totalAngle)
        {
            float target = twistAngle + rotation;
            int limit = 0;
            if (target > maxBank)
            {
                target = maxBank;
                limit = 1;
            }
            else if (target < -maxBank)
            {
                target = -maxBank;
                limit = -1;
            }
            float applied = target - twistAngle;
            totalAngle = applied;
            twistAngle = target;

            Connection connection = GetConnection();
            if (applied != 0f && connection != null && connection.IsValid)
            {
                SplineComputer computer = connection.computer;
                SplinePoint point = computer.GetPoint(connection.pointIndex);
                Vector3 forward = computer.Evaluate(computer.PointPercent(connection.pointIndex)).direction;
                point.normal = Quaternion.AngleAxis(applied, forward) * point.normal;
                computer.SetPoint(connection.pointIndex, point);
            }
            return limit;
        }

        // Writes the node's position to its points if the transform moved since the last write.
        internal void PushTransform()
        {
            Vector3 position = transform.position;
            if (position == lastPosition)
            {
                return;
            }
            lastPosition = position;
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].IsValid)
                {
                    connections[i].computer.SetPointPositionFromNode(connections[i].pointIndex, position);
                }
            }
        }

        private bool IsConnectedTo(SplineComputer computer)
        {
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].computer == computer)
                {
                    return true;
                }
            }
            return false;
        }

        private void Awake()
        {
            lastPosition = transform.position;
        }

        private void Update()
        {
            PushTransform();
        }

        private void LateUpdate()
        {
            PushTransform();
        }

        private void OnDestroy()
        {
            ClearConnections();
        }
    }
}
