// Stand-in for Dreamteck.Splines.SplineFollower: moves its object along the computer's spline at followSpeed units a second.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineFollower : SplineUser
    {
        public bool autoFollow = true;
        public float followSpeed = 1f;

        private readonly SplineResult result = new SplineResult();

        // Where the follower is on the spline now.
        public SplineResult followResult
        {
            get { return result; }
        }

        public void SetPercent(double percent)
        {
            MoveTo(percent);
        }

        public void Restart(double startPosition = 0.0)
        {
            MoveTo(startPosition);
        }

        // Places the follower distance world units along the spline from its start.
        public void SetDistance(float distance)
        {
            if (computer == null)
            {
                return;
            }
            MoveTo(computer.Travel(0.0, distance));
        }

        private void MoveTo(double percent)
        {
            if (percent < 0.0)
            {
                percent = 0.0;
            }
            else if (percent > 1.0)
            {
                percent = 1.0;
            }
            if (computer == null)
            {
                result.percent = percent;
                return;
            }
            computer.EvaluateInto(result, percent);
            ApplyMotion();
        }

        // The object takes the result's position, facing along the spline with the normal up.
        private void ApplyMotion()
        {
            transform.position = result.position;
            if (result.direction.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(result.direction, result.normal);
            }
        }

        // Auto-follow stops at either end of the spline.
        private void Update()
        {
            if (!autoFollow || computer == null || updateMethod != UpdateMethod.Update || followSpeed == 0f)
            {
                return;
            }
            MoveTo(computer.Travel(result.percent, followSpeed * Time.deltaTime));
        }
    }
}
