/*
 * Three winding values, with NONE as 0, the type's default value.
 */
namespace Delaunay.Geo
{
	public enum Winding
	{
		NONE,
		CLOCKWISE,
		COUNTERCLOCKWISE
	}
}
