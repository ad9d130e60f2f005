using UnityEngine;

public static class VectorMath
{

    // yaw == [-180,180] -> along the horizontal
    // pitch == [-90, 90] -> along the vertical

    public static Vector3 YawPitchFromForward(this Vector3 vector)
    {
        // The y component is removed to get the horizontal direction used for yaw.
        Vector3 vectorFlat = vector;
        vectorFlat.y = 0f;

        // -------- YAW
        // cross product gives us info about the vector we pass
        Vector3 cross = Vector3.Cross(Vector3.forward, vectorFlat);
        float yaw = Vector3.Angle(Vector3.forward, vectorFlat);

        // Angle returns 0..180; the sign of the cross product's y makes leftward turns negative,
        // giving yaw in -180..180.
        if (cross.y < 0)
        {
            yaw *= -1;
        }

        // --------- PITCH
        float pitch = Vector3.Angle(vectorFlat, vector);

        // Pitch is negated for upward vectors, matching Unity's convention that a positive x
        // rotation looks down.
        if (vector.y > 0)
        {
            pitch *= -1;
        }

        return new Vector3(pitch, yaw, 0);
    }

}
