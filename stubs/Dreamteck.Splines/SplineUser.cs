// Stand-in for Dreamteck.Splines.SplineUser: the base of components that work on a SplineComputer.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineUser : MonoBehaviour
    {
        public enum UpdateMethod
        {
            Update
        }

        public UpdateMethod updateMethod = UpdateMethod.Update;

        private SplineComputer splineComputer;

        // Held in a plain field (not serialized), so a new user starts with no computer.
        public SplineComputer computer
        {
            get { return splineComputer; }
            set { splineComputer = value; }
        }
    }
}
