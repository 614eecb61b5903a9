/*
 * Two values, MINIMUM as 0 and MAXIMUM as 1, the only choices.
 */
namespace Delaunay
{
	public enum KruskalType
	{
		MINIMUM,
		MAXIMUM
	}
}
