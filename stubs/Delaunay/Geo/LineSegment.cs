// Stand-in for Delaunay.Geo.LineSegment (the Delaunay/Voronoi plug-in library): replacement written
// from its callers; a segment between two points of the triangulation.
using UnityEngine;

namespace Delaunay.Geo
{
	/// <summary>
	/// A segment from p0 to p1. Compared by reference, so it can key a dictionary per edge.
	/// </summary>
	public sealed class LineSegment
	{
		public Vector2? p0;
		public Vector2? p1;

		public LineSegment(Vector2? p0, Vector2? p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}
	}
}
