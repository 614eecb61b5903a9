/*
 * Two choices, VERTEX as 0 and SITE as 1, with VERTEX the default.
 */
namespace Delaunay
{
	public enum VertexOrSite
	{
		VERTEX,
		SITE
	}
}
