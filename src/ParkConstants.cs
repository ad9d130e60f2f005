/// <summary>
/// Constants of the park grid: the four rotations of an entity and the ground textures of a block.
/// </summary>
public static class ParkConstants
{
    /// <summary>
    /// Quarter turns, clockwise seen from above.
    /// </summary>
    public enum RotationAngleMultiplier
    {
        Rotated_0 = 0,
        Rotated_90 = 1,
        Rotated_180 = 2,
        Rotated_270 = 3
    }

    public enum TileTextureType
    {
        Path = 0,
        Grass = 1
    }

    /// <summary>
    /// The rotation in degrees around the vertical axis: 0, 90, 180 or 270.
    /// </summary>
    public static float ConvertRotationAngleMultiplierToAngle(RotationAngleMultiplier rotation)
    {
        return (int)rotation * 90f;
    }
}
