// Stand-in for Dreamteck.Splines.SplineResult: a spline evaluated at one percent (world position, direction, normal).
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineResult
    {
        public Vector3 position = Vector3.zero;
        public Vector3 direction = Vector3.forward;
        public Vector3 normal = Vector3.up;
        public double percent;
    }
}
