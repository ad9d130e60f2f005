// Stand-in for Dreamteck.Splines.SplineComputer: a Catmull-Rom spline through its points, kept in the object's local space and evaluated in world space.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>
    /// This stub always draws a Catmull-Rom curve through the point positions and has no type
    /// setting. Dreamteck's SplineComputer can also build Bezier, B-spline, Hermite and linear
    /// splines. The tangents here are converted and moved with nodes, but the curve code never
    /// reads them.
    /// </summary>
    public class SplineComputer : MonoBehaviour
    {
        public enum Space
        {
            World,
            Local
        }

        // Samples per segment for lengths, travel and projection.
        private const int SamplesPerSegment = 16;

        // Points in the transform's local space.
        [SerializeField] private SplinePoint[] points = new SplinePoint[0];
        [SerializeField] private bool closed;

        private readonly List<Node> nodes = new List<Node>();

        // World-space cache, rebuilt when the points or the transform change.
        private int version;
        private int cachedVersion = -1;
        private Vector3 cachedOrigin, cachedRight, cachedUp, cachedForward;
        private Vector3[] worldPositions = new Vector3[0];
        private Vector3[] worldNormals = new Vector3[0];
        private Vector3[] samplePositions = new Vector3[0];
        private double[] sampleLengths = new double[0];

        public bool isClosed
        {
            get { return closed && PointArray.Length >= 3; }
        }

        public int pointCount
        {
            get { return PointArray.Length; }
        }

        private SplinePoint[] PointArray
        {
            get
            {
                if (points == null)
                {
                    points = new SplinePoint[0];
                }
                return points;
            }
        }

        public SplinePoint[] GetPoints(Space space = Space.World)
        {
            SyncNodes();
            SplinePoint[] source = PointArray;
            SplinePoint[] result = new SplinePoint[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                result[i] = space == Space.World ? ToWorld(source[i]) : source[i];
            }
            return result;
        }

        public SplinePoint GetPoint(int index, Space space = Space.World)
        {
            SyncNodes();
            SplinePoint[] source = PointArray;
            if (index < 0 || index >= source.Length)
            {
                throw new IndexOutOfRangeException("Point index " + index + " is out of range (" + source.Length + " points)");
            }
            return space == Space.World ? ToWorld(source[index]) : source[index];
        }

        public void SetPoints(SplinePoint[] newPoints, Space space = Space.World)
        {
            SyncNodes();
            SplinePoint[] stored = new SplinePoint[newPoints == null ? 0 : newPoints.Length];
            for (int i = 0; i < stored.Length; i++)
            {
                stored[i] = space == Space.World ? ToLocal(newPoints[i]) : newPoints[i];
            }
            points = stored;
            version++;
        }

        // An index past the end grows the spline up to that point.
        public void SetPoint(int index, SplinePoint point, Space space = Space.World)
        {
            SyncNodes();
            if (index < 0)
            {
                throw new IndexOutOfRangeException("Point index " + index + " is out of range");
            }
            SplinePoint stored = space == Space.World ? ToLocal(point) : point;
            SplinePoint[] source = PointArray;
            // The array is copied before the change, so a copy of this component made by
            // Instantiate never shares its points.
            SplinePoint[] copy = new SplinePoint[Math.Max(source.Length, index + 1)];
            Array.Copy(source, copy, source.Length);
            for (int i = source.Length; i < copy.Length; i++)
            {
                copy[i] = stored;
            }
            copy[index] = stored;
            points = copy;
            version++;
        }

        // A closed spline joins its last point back to the first; it needs three points.
        public void Close()
        {
            if (closed)
            {
                return;
            }
            if (PointArray.Length < 3)
            {
                Debug.LogError("Spline " + name + " needs at least 3 points before it can be closed. Current points: " + PointArray.Length);
                return;
            }
            closed = true;
            version++;
        }

        public void Break()
        {
            if (!closed)
            {
                return;
            }
            closed = false;
            version++;
        }

        /// <summary>
        /// World length between two percents (in either order). The length is measured on the
        /// computer's own samples; resolution and address are accepted for the call shape.
        /// </summary>
        public float CalculateLength(double from = 0.0, double to = 1.0, double resolution = 1.0, SplineAddress address = null)
        {
            SyncNodes();
            UpdateCache();
            double a = LengthAt(Clamp01(from));
            double b = LengthAt(Clamp01(to));
            return (float)Math.Abs(b - a);
        }

        /// <summary>
        /// Percent (within from..to) of the spline point nearest to the given world point. The
        /// samples are searched first, then the nearest stretch is refined subdivide times over.
        /// </summary>
        public double Project(Vector3 point, int subdivide = 4, double from = 0.0, double to = 1.0)
        {
            SyncNodes();
            UpdateCache();
            from = Clamp01(from);
            to = Clamp01(to);
            if (to < from)
            {
                double swap = from;
                from = to;
                to = swap;
            }
            int sampleCount = samplePositions.Length;
            if (sampleCount < 2)
            {
                return from;
            }
            int last = sampleCount - 1;
            int firstSample = (int)Math.Ceiling(from * last);
            int lastSample = (int)Math.Floor(to * last);

            double best = from;
            double bestDistance = SqrDistance(EvaluatePosition(from), point);
            double toDistance = SqrDistance(EvaluatePosition(to), point);
            if (toDistance < bestDistance)
            {
                best = to;
                bestDistance = toDistance;
            }
            for (int i = firstSample; i <= lastSample; i++)
            {
                double d = SqrDistance(samplePositions[i], point);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = (double)i / last;
                }
            }

            // Golden-section search on the stretch around the best sample.
            double step = 1.0 / last;
            double lo = Math.Max(from, best - step);
            double hi = Math.Min(to, best + step);
            int iterations = 10 * Math.Max(1, subdivide);
            const double ratio = 0.6180339887498949;
            double x1 = hi - ratio * (hi - lo);
            double x2 = lo + ratio * (hi - lo);
            double f1 = SqrDistance(EvaluatePosition(x1), point);
            double f2 = SqrDistance(EvaluatePosition(x2), point);
            for (int i = 0; i < iterations && hi - lo > 1e-10; i++)
            {
                if (f1 < f2)
                {
                    hi = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = hi - ratio * (hi - lo);
                    f1 = SqrDistance(EvaluatePosition(x1), point);
                }
                else
                {
                    lo = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = lo + ratio * (hi - lo);
                    f2 = SqrDistance(EvaluatePosition(x2), point);
                }
            }
            double refined = (lo + hi) * 0.5;
            if (SqrDistance(EvaluatePosition(refined), point) < bestDistance)
            {
                best = refined;
            }
            return best;
        }

        /// <summary>
        /// The address is ignored, so even a non-null one evaluates only this computer. Dreamteck's
        /// Evaluate follows a given address's route across junctions to other splines.
        /// </summary>
        public SplineResult Evaluate(double percent, SplineAddress address = null)
        {
            SyncNodes();
            UpdateCache();
            SplineResult result = new SplineResult();
            EvaluateInto(result, Clamp01(percent));
            return result;
        }

        // ---- Used by the followers and nodes of this package ----

        // Percent reached after moving distance (world units, negative goes back) from a percent;
        // it stops at either end.
        internal double Travel(double from, double distance)
        {
            SyncNodes();
            UpdateCache();
            from = Clamp01(from);
            double total = sampleLengths.Length == 0 ? 0.0 : sampleLengths[sampleLengths.Length - 1];
            if (total <= 0.0)
            {
                if (distance > 0.0)
                {
                    return 1.0;
                }
                return distance < 0.0 ? 0.0 : from;
            }
            double target = LengthAt(from) + distance;
            if (target >= total)
            {
                return 1.0;
            }
            if (target <= 0.0)
            {
                return 0.0;
            }
            return PercentAtLength(target);
        }

        internal void EvaluateInto(SplineResult result, double percent)
        {
            SyncNodes();
            UpdateCache();
            result.percent = percent;
            int count = worldPositions.Length;
            if (count == 0)
            {
                result.position = transform.position;
                result.direction = Vector3.forward;
                result.normal = Vector3.up;
                return;
            }
            if (count == 1)
            {
                result.position = worldPositions[0];
                result.direction = Vector3.forward;
                result.normal = SafeNormal(worldNormals[0]);
                return;
            }
            int segment;
            float t;
            Locate(percent, out segment, out t);
            result.position = SegmentPosition(segment, t);
            result.direction = SegmentDirection(segment, t);
            Vector3 n0 = SafeNormal(worldNormals[segment]);
            Vector3 n1 = SafeNormal(worldNormals[PointIndex(segment + 1)]);
            result.normal = SlerpDirection(n0, n1, t);
        }

        // Percent of a control point along the spline.
        internal double PointPercent(int index)
        {
            int segments = SegmentCount;
            if (segments <= 0)
            {
                return 0.0;
            }
            return Clamp01((double)index / segments);
        }

        internal void AddNode(Node node)
        {
            if (!nodes.Contains(node))
            {
                nodes.Add(node);
            }
        }

        internal void RemoveNode(Node node)
        {
            nodes.Remove(node);
        }

        // A node moved to a new world position: its point follows, nothing else changes.
        internal void SetPointPositionFromNode(int index, Vector3 worldPosition)
        {
            SplinePoint[] source = PointArray;
            if (index < 0 || index >= source.Length)
            {
                return;
            }
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            if (source[index].position == local)
            {
                return;
            }
            SplinePoint[] copy = (SplinePoint[])source.Clone();
            Vector3 offset = local - copy[index].position;
            copy[index].position = local;
            copy[index].tangent += offset;
            copy[index].tangent2 += offset;
            points = copy;
            version++;
        }

        // Nodes whose transforms moved since they last wrote push their positions now, so every
        // read sees the track where the nodes are.
        private void SyncNodes()
        {
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                if (nodes[i] == null)
                {
                    nodes.RemoveAt(i);
                    continue;
                }
                nodes[i].PushTransform();
            }
        }

        // ---- Geometry ----

        private int SegmentCount
        {
            get
            {
                int count = worldPositions.Length;
                if (count < 2)
                {
                    return 0;
                }
                return isClosed ? count : count - 1;
            }
        }

        private void UpdateCache()
        {
            Vector3 origin = transform.TransformPoint(Vector3.zero);
            Vector3 right = transform.TransformPoint(Vector3.right);
            Vector3 up = transform.TransformPoint(Vector3.up);
            Vector3 forward = transform.TransformPoint(Vector3.forward);
            if (cachedVersion == version && origin == cachedOrigin && right == cachedRight && up == cachedUp && forward == cachedForward)
            {
                return;
            }
            cachedVersion = version;
            cachedOrigin = origin;
            cachedRight = right;
            cachedUp = up;
            cachedForward = forward;

            SplinePoint[] source = PointArray;
            worldPositions = new Vector3[source.Length];
            worldNormals = new Vector3[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                worldPositions[i] = transform.TransformPoint(source[i].position);
                worldNormals[i] = transform.TransformDirection(source[i].normal);
            }

            int segments = SegmentCount;
            if (segments == 0)
            {
                samplePositions = worldPositions.Length == 1 ? new Vector3[] { worldPositions[0] } : new Vector3[0];
                sampleLengths = samplePositions.Length == 1 ? new double[] { 0.0 } : new double[0];
                return;
            }
            int sampleCount = segments * SamplesPerSegment + 1;
            samplePositions = new Vector3[sampleCount];
            sampleLengths = new double[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                int segment = Math.Min(i / SamplesPerSegment, segments - 1);
                float t = (float)(i - segment * SamplesPerSegment) / SamplesPerSegment;
                samplePositions[i] = SegmentPosition(segment, t);
                sampleLengths[i] = i == 0 ? 0.0 : sampleLengths[i - 1] + Math.Sqrt(SqrDistance(samplePositions[i], samplePositions[i - 1]));
            }
        }

        private Vector3 EvaluatePosition(double percent)
        {
            if (worldPositions.Length == 0)
            {
                return transform.position;
            }
            if (worldPositions.Length == 1)
            {
                return worldPositions[0];
            }
            int segment;
            float t;
            Locate(percent, out segment, out t);
            return SegmentPosition(segment, t);
        }

        private void Locate(double percent, out int segment, out float t)
        {
            int segments = SegmentCount;
            double x = Clamp01(percent) * segments;
            segment = (int)Math.Floor(x);
            if (segment >= segments)
            {
                segment = segments - 1;
            }
            t = (float)(x - segment);
        }

        // Control point i; wraps on a closed spline, and is mirrored past the ends of an open one.
        private Vector3 ControlPoint(int i)
        {
            int count = worldPositions.Length;
            if (isClosed)
            {
                return worldPositions[PointIndex(i)];
            }
            if (i < 0)
            {
                return worldPositions[0] * 2f - worldPositions[1];
            }
            if (i >= count)
            {
                return worldPositions[count - 1] * 2f - worldPositions[count - 2];
            }
            return worldPositions[i];
        }

        private int PointIndex(int i)
        {
            int count = worldPositions.Length;
            return ((i % count) + count) % count;
        }

        private Vector3 SegmentPosition(int segment, float t)
        {
            Vector3 p0 = ControlPoint(segment - 1);
            Vector3 p1 = ControlPoint(segment);
            Vector3 p2 = ControlPoint(segment + 1);
            Vector3 p3 = ControlPoint(segment + 2);
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1
                + (p2 - p0) * t
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
                + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        // Unit tangent; where the curve stands still (repeated points) the chord to the next
        // distinct point is used instead.
        private Vector3 SegmentDirection(int segment, float t)
        {
            Vector3 p0 = ControlPoint(segment - 1);
            Vector3 p1 = ControlPoint(segment);
            Vector3 p2 = ControlPoint(segment + 1);
            Vector3 p3 = ControlPoint(segment + 2);
            Vector3 derivative = 0.5f * ((p2 - p0)
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t)
                + (3f * p1 - p0 - 3f * p2 + p3) * (3f * t * t));
            if (derivative.sqrMagnitude > 1e-12f)
            {
                return derivative.normalized;
            }
            int count = worldPositions.Length;
            for (int k = 1; k <= count; k++)
            {
                Vector3 ahead = ControlPoint(segment + k) - p1;
                if (ahead.sqrMagnitude > 1e-12f)
                {
                    return ahead.normalized;
                }
                Vector3 behind = p1 - ControlPoint(segment - k);
                if (behind.sqrMagnitude > 1e-12f)
                {
                    return behind.normalized;
                }
            }
            return Vector3.forward;
        }

        private double LengthAt(double percent)
        {
            int count = sampleLengths.Length;
            if (count < 2)
            {
                return 0.0;
            }
            double x = percent * (count - 1);
            int i = (int)Math.Floor(x);
            if (i >= count - 1)
            {
                return sampleLengths[count - 1];
            }
            return sampleLengths[i] + (sampleLengths[i + 1] - sampleLengths[i]) * (x - i);
        }

        private double PercentAtLength(double length)
        {
            int count = sampleLengths.Length;
            int lo = 0;
            int hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (sampleLengths[mid] <= length)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            double span = sampleLengths[hi] - sampleLengths[lo];
            double f = span > 0.0 ? (length - sampleLengths[lo]) / span : 0.0;
            return Clamp01((lo + f) / (count - 1));
        }

        private SplinePoint ToWorld(SplinePoint point)
        {
            point.position = transform.TransformPoint(point.position);
            point.tangent = transform.TransformPoint(point.tangent);
            point.tangent2 = transform.TransformPoint(point.tangent2);
            point.normal = transform.TransformDirection(point.normal);
            return point;
        }

        private SplinePoint ToLocal(SplinePoint point)
        {
            point.position = transform.InverseTransformPoint(point.position);
            point.tangent = transform.InverseTransformPoint(point.tangent);
            point.tangent2 = transform.InverseTransformPoint(point.tangent2);
            point.normal = transform.InverseTransformDirection(point.normal);
            return point;
        }

        private static Vector3 SafeNormal(Vector3 normal)
        {
            return normal.sqrMagnitude > 1e-12f ? normal.normalized : Vector3.up;
        }

        // Turns unit vector a towards unit vector b by the fraction t of the angle between them.
        private static Vector3 SlerpDirection(Vector3 a, Vector3 b, float t)
        {
            float angle = Vector3.Angle(a, b);
            if (angle < 1e-4f)
            {
                return a;
            }
            Vector3 axis = Vector3.Cross(a, b);
            if (axis.sqrMagnitude < 1e-12f)
            {
                // Opposite vectors: any axis at right angles to a will do.
                axis = Vector3.Cross(a, Vector3.right);
                if (axis.sqrMagnitude < 1e-12f)
                {
                    axis = Vector3.Cross(a, Vector3.forward);
                }
            }
            return (Quaternion.AngleAxis(angle * t, axis.normalized) * a).normalized;
        }

        private static double SqrDistance(Vector3 a, Vector3 b)
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            double dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz;
        }

        private static double Clamp01(double value)
        {
            if (value < 0.0)
            {
                return 0.0;
            }
            return value > 1.0 ? 1.0 : value;
        }
    }
}
