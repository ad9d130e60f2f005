// Stand-in for Dreamteck.Splines.SplinePoint: one control point of a spline (position, normal, size, colour, tangents).
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    [Serializable]
    public struct SplinePoint
    {
        public Vector3 position;
        public Color color;
        public Vector3 normal;
        public float size;
        public Vector3 tangent;
        public Vector3 tangent2;

        // A default point: facing up, size 1, white, at the origin.
        public SplinePoint()
        {
            position = Vector3.zero;
            color = Color.white;
            normal = Vector3.up;
            size = 1f;
            tangent = Vector3.zero;
            tangent2 = Vector3.zero;
        }

        public SplinePoint(Vector3 position) : this(position, position)
        {
        }

        // The second tangent mirrors the first through the point.
        public SplinePoint(Vector3 position, Vector3 tangent)
        {
            this.position = position;
            this.color = Color.white;
            this.normal = Vector3.up;
            this.size = 1f;
            this.tangent = tangent;
            this.tangent2 = position + (position - tangent);
        }
    }
}
