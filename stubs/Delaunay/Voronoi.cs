// Stand-in for Delaunay.Voronoi (the Delaunay/Voronoi plug-in library): replacement written from its
// callers. It really computes the Delaunay triangulation of the sites (a sweep triangulation made
// Delaunay by edge flips) and its minimum or maximum spanning tree (Kruskal). The Voronoi cells
// themselves, which the colors and the plot bounds are for, are not computed: no caller asks for them.
using System.Collections.Generic;
using Delaunay.Geo;
using UnityEngine;

namespace Delaunay
{
	/// <summary>
	/// Built once from the sites; the triangulation is computed in the constructor. Equal sites count
	/// once. The result depends only on the set of sites, not on their order in the list.
	/// </summary>
	public sealed class Voronoi
	{
		// Distinct sites, sorted by x, then y.
		private readonly List<Vector2> sites = new List<Vector2>();
		// Counter-clockwise triangles over indices into sites.
		private readonly List<Triangle> triangles = new List<Triangle>();
		// Undirected edges of the triangulation, p1 < p2, sorted by (p1, p2).
		private readonly List<Edge> edges = new List<Edge>();

		public Voronoi(List<Vector2> points, List<uint> colors, Rect plotBounds)
		{
			if (points != null)
			{
				HashSet<Vector2> seen = new HashSet<Vector2>();
				foreach (Vector2 point in points)
				{
					if (seen.Add(point))
					{
						sites.Add(point);
					}
				}
			}
			sites.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));

			Triangulate();
			MakeDelaunay();
			CollectEdges();
		}

		/// <summary>
		/// The edges of the triangulation, as new segments in a new list on every call, so the caller
		/// may change the list.
		/// </summary>
		public List<LineSegment> DelaunayTriangulation()
		{
			List<LineSegment> segments = new List<LineSegment>(edges.Count);
			foreach (Edge edge in edges)
			{
				segments.Add(new LineSegment(sites[edge.p1], sites[edge.p2]));
			}
			return segments;
		}

		/// <summary>
		/// Kruskal over the triangulation's edges: shortest first for MINIMUM, longest first for
		/// MAXIMUM; of equal lengths the earlier edge in DelaunayTriangulation() order goes first.
		/// </summary>
		public List<LineSegment> SpanningTree(KruskalType type)
		{
			List<int> order = new List<int>(edges.Count);
			List<double> lengths = new List<double>(edges.Count);
			for (int i = 0; i < edges.Count; i++)
			{
				order.Add(i);
				double dx = (double)sites[edges[i].p2].x - sites[edges[i].p1].x;
				double dy = (double)sites[edges[i].p2].y - sites[edges[i].p1].y;
				lengths.Add(System.Math.Sqrt(dx * dx + dy * dy));
			}
			order.Sort((a, b) =>
			{
				int byLength = type == KruskalType.MAXIMUM ? lengths[b].CompareTo(lengths[a]) : lengths[a].CompareTo(lengths[b]);
				return byLength != 0 ? byLength : a.CompareTo(b);
			});

			int[] parent = new int[sites.Count];
			for (int i = 0; i < parent.Length; i++)
			{
				parent[i] = i;
			}

			List<LineSegment> tree = new List<LineSegment>();
			foreach (int index in order)
			{
				int rootA = FindRoot(parent, edges[index].p1);
				int rootB = FindRoot(parent, edges[index].p2);
				if (rootA == rootB)
				{
					continue;
				}
				parent[rootA] = rootB;
				tree.Add(new LineSegment(sites[edges[index].p1], sites[edges[index].p2]));
			}
			return tree;
		}

		private static int FindRoot(int[] parent, int i)
		{
			while (parent[i] != i)
			{
				parent[i] = parent[parent[i]];
				i = parent[i];
			}
			return i;
		}

		// Positive when a, b, c turn counter-clockwise, zero when they are on one line.
		private double Orient(int a, int b, int c)
		{
			double ax = sites[a].x, ay = sites[a].y;
			return ((double)sites[b].x - ax) * ((double)sites[c].y - ay) - ((double)sites[b].y - ay) * ((double)sites[c].x - ax);
		}

		// Positive when d lies strictly inside the circle through the counter-clockwise a, b, c.
		private double InCircle(int a, int b, int c, int d)
		{
			double dx = sites[d].x, dy = sites[d].y;
			double adx = sites[a].x - dx, ady = sites[a].y - dy;
			double bdx = sites[b].x - dx, bdy = sites[b].y - dy;
			double cdx = sites[c].x - dx, cdy = sites[c].y - dy;
			double ad = adx * adx + ady * ady;
			double bd = bdx * bdx + bdy * bdy;
			double cd = cdx * cdx + cdy * cdy;
			return adx * (bdy * cd - bd * cdy) - ady * (bdx * cd - bd * cdx) + ad * (bdx * cdy - bdy * cdx);
		}

		private void AddCounterClockwise(int a, int b, int c)
		{
			if (Orient(a, b, c) > 0)
			{
				triangles.Add(new Triangle(a, b, c));
			}
			else
			{
				triangles.Add(new Triangle(b, a, c));
			}
		}

		/// <summary>
		/// Sweep in sorted order: each new site lies outside the hull so far, and is joined to every
		/// hull edge it sees. Sites all on one line give no triangle (CollectEdges chains them).
		/// </summary>
		private void Triangulate()
		{
			int n = sites.Count;
			if (n < 3)
			{
				return;
			}

			int first = 2;
			while (first < n && Orient(0, 1, first) == 0)
			{
				first++;
			}
			if (first == n)
			{
				return;
			}

			// Sites 0 .. first-1 lie on one line, in order along it; site "first" is off it.
			for (int i = 0; i < first - 1; i++)
			{
				AddCounterClockwise(i, i + 1, first);
			}
			List<int> hull = new List<int>();
			if (Orient(0, first - 1, first) > 0)
			{
				for (int i = 0; i <= first; i++)
				{
					hull.Add(i);
				}
			}
			else
			{
				for (int i = first; i >= 0; i--)
				{
					hull.Add(i);
				}
			}

			for (int p = first + 1; p < n; p++)
			{
				int m = hull.Count;
				// The hull edges p sees (strictly on their outer side) are one run; find its start.
				int start = -1;
				for (int i = 0; i < m; i++)
				{
					bool visible = Orient(hull[i], hull[(i + 1) % m], p) < 0;
					bool previousVisible = Orient(hull[(i + m - 1) % m], hull[i], p) < 0;
					if (visible && !previousVisible)
					{
						start = i;
						break;
					}
				}
				if (start < 0)
				{
					// Only possible through rounding with coordinates that are not whole numbers.
					continue;
				}

				int end = start;
				while (Orient(hull[end % m], hull[(end + 1) % m], p) < 0 && end < start + m)
				{
					triangles.Add(new Triangle(hull[(end + 1) % m], hull[end % m], p));
					end++;
				}

				// New hull: from the end of the run round to its start, then p.
				List<int> newHull = new List<int>();
				for (int i = end; ; i++)
				{
					newHull.Add(hull[i % m]);
					if (i % m == start)
					{
						break;
					}
				}
				newHull.Add(p);
				hull = newHull;
			}
		}

		private static long Key(int a, int b)
		{
			return ((long)a << 32) | (uint)b;
		}

		private static void Register(Dictionary<long, int> owner, Triangle t, int index)
		{
			owner[Key(t.p1, t.p2)] = index;
			owner[Key(t.p2, t.p3)] = index;
			owner[Key(t.p3, t.p1)] = index;
		}

		private static void Unregister(Dictionary<long, int> owner, Triangle t)
		{
			owner.Remove(Key(t.p1, t.p2));
			owner.Remove(Key(t.p2, t.p3));
			owner.Remove(Key(t.p3, t.p1));
		}

		/// <summary>
		/// Flips every edge whose opposite site lies strictly inside a neighbour's circumcircle until
		/// none is left (Lawson). Sites on a common circle keep the diagonal they have.
		/// </summary>
		private void MakeDelaunay()
		{
			// Directed edge (a, b) -> the triangle that has it in counter-clockwise order.
			Dictionary<long, int> owner = new Dictionary<long, int>();
			for (int i = 0; i < triangles.Count; i++)
			{
				Register(owner, triangles[i], i);
			}

			int maxPasses = sites.Count * sites.Count + 100;
			bool flipped = true;
			for (int pass = 0; flipped && pass < maxPasses; pass++)
			{
				flipped = false;
				for (int t = 0; t < triangles.Count; t++)
				{
					for (int e = 0; e < 3; e++)
					{
						Triangle tri = triangles[t];
						int a = e == 0 ? tri.p1 : e == 1 ? tri.p2 : tri.p3;
						int b = e == 0 ? tri.p2 : e == 1 ? tri.p3 : tri.p1;
						int c = e == 0 ? tri.p3 : e == 1 ? tri.p1 : tri.p2;
						int u;
						if (!owner.TryGetValue(Key(b, a), out u))
						{
							continue;
						}
						Triangle other = triangles[u];
						int d = other.p1 != a && other.p1 != b ? other.p1 : other.p2 != a && other.p2 != b ? other.p2 : other.p3;
						if (InCircle(a, b, c, d) <= 0)
						{
							continue;
						}

						// The quadrilateral a, d, b, c is convex and counter-clockwise: swap the
						// diagonal a-b for c-d.
						Unregister(owner, tri);
						Unregister(owner, other);
						triangles[t] = new Triangle(a, d, c);
						triangles[u] = new Triangle(d, b, c);
						Register(owner, triangles[t], t);
						Register(owner, triangles[u], u);
						flipped = true;
					}
				}
			}
		}

		private void CollectEdges()
		{
			HashSet<long> seen = new HashSet<long>();
			if (triangles.Count == 0)
			{
				// No triangle: zero or one site, or all sites on one line, sorted along it.
				for (int i = 0; i + 1 < sites.Count; i++)
				{
					edges.Add(new Edge(i, i + 1));
				}
				return;
			}

			foreach (Triangle t in triangles)
			{
				AddEdge(seen, t.p1, t.p2);
				AddEdge(seen, t.p2, t.p3);
				AddEdge(seen, t.p3, t.p1);
			}
			edges.Sort((x, y) => x.p1 != y.p1 ? x.p1.CompareTo(y.p1) : x.p2.CompareTo(y.p2));
		}

		private void AddEdge(HashSet<long> seen, int a, int b)
		{
			int low = a < b ? a : b;
			int high = a < b ? b : a;
			if (seen.Add(Key(low, high)))
			{
				edges.Add(new Edge(low, high));
			}
		}
	}
}
