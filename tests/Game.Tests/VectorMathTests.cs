using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class VectorMathTests
    {
        [Fact]
        public void YawAndPitchHaveTheSignsTheCommentsState()
        {
            // Result is (pitch, yaw, 0): turning right gives positive yaw, left negative.
            Vector3 right = new Vector3(1f, 0f, 1f).YawPitchFromForward();
            Vector3 left = new Vector3(-1f, 0f, 1f).YawPitchFromForward();
            Assert.Equal(45f, right.y, 3);
            Assert.Equal(-45f, left.y, 3);
            Assert.Equal(0f, right.x, 3);

            // Pointing up gives negative pitch (a positive x rotation looks down), pointing down positive.
            Vector3 up = new Vector3(0f, 1f, 1f).YawPitchFromForward();
            Vector3 down = new Vector3(0f, -1f, 1f).YawPitchFromForward();
            Assert.Equal(-45f, up.x, 3);
            Assert.Equal(45f, down.x, 3);
            Assert.Equal(0f, up.y, 3);

            // The angles agree with the engine's rotation: Euler(pitch, yaw, 0) turns forward onto the vector.
            Vector3 vector = new Vector3(-2f, 1.5f, -3f);
            Vector3 angles = vector.YawPitchFromForward();
            Vector3 turned = Quaternion.Euler(angles.x, angles.y, 0f) * Vector3.forward;
            Assert.True(Vector3.Angle(turned, vector) < 0.01f);
        }
    }
}
