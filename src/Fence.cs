/// <summary>
/// Fences painted on the park's blocks are known by an id; NO_FENCE marks a block without one, and
/// painting it erases the fence there.
/// </summary>
public static class Fence
{
	public const int NO_FENCE = -1;
}
