/*
 * Requires implementers to expose a read-only Vector2 through the Coord property.
 */
using UnityEngine;
namespace Delaunay
{
	public interface ICoord
	{
		Vector2 Coord { get; }
	}
}
