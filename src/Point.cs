/// <summary>
/// A cell of the park grid: x is the column, y the row. A value type, so a copy can be changed
/// without touching the original.
/// </summary>
public struct Point
{
	public int x;
	public int y;

	public static readonly Point zero = new Point(0, 0);

	public Point(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static Point operator +(Point a, Point b)
	{
		return new Point(a.x + b.x, a.y + b.y);
	}

	public static bool operator ==(Point a, Point b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(Point a, Point b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is Point && (Point)obj == this;
	}

	public override int GetHashCode()
	{
		return x * 73856093 ^ y * 19349663;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
