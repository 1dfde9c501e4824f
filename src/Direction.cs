/// <summary>
/// The six axis directions: up, down, left, right, forward and back.
/// </summary>
public enum Direction
{
	up,
	down,
	left,
	right,
	forward,
	back
}
