/// <summary>
/// The size of one block of the park grid in world units: 10 wide, and 10 for each level of height
/// (an entity of height 3 stands 30 units tall).
/// </summary>
public static class Tile
{
	public const int width = 10;
	public const int height = 10;
}
