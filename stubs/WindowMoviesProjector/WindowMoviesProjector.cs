// Stand-in for WindowMoviesProjector (window movie projector asset): plain replacement, keeps which
// clip it projects; shows nothing.
using Dollhouse;
using UnityEngine;

public class WindowMoviesProjector : MonoBehaviour
{
	private bool projecting;
	private WindowMoviesProjectionType clip;

	public void StartProjection(WindowMoviesProjectionType type)
	{
		clip = type;
		projecting = true;
	}

	public void StopProjection()
	{
		projecting = false;
	}
}
