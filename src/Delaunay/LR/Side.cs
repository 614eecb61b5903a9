/*
 * Two sides, LEFT as 0 and RIGHT as 1, nothing else.
 */
namespace Delaunay.LR
{
	public enum Side
	{
		LEFT,
		RIGHT
	}
}
