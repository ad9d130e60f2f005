// Stand-in for Dreamteck.Splines.ExtrudeMesh: the rail extruder; it keeps its settings and the spline it was built on, and draws nothing.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class ExtrudeMesh : SplineUser
    {
        private Mesh source;
        private float meshRotation;
        private int repeatCount = 1;

        // The mesh laid along the spline.
        public Mesh sourceMesh
        {
            get { return source; }
            set { source = value; }
        }

        // Roll of the source mesh around the spline, in degrees.
        public float rotation
        {
            get { return meshRotation; }
            set { meshRotation = value; }
        }

        // How many copies of the source mesh fill the spline.
        public int repeat
        {
            get { return repeatCount; }
            set { repeatCount = value < 1 ? 1 : value; }
        }

        // Rebuilds the rail on the given spline at once.
        public void RebuildImmediate(SplineComputer splineComputer)
        {
            computer = splineComputer;
        }
    }
}
