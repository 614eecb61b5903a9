// Stand-in for RainCameraController (RainDrop screen effect): plain replacement, keeps its alpha and
// whether it plays; draws nothing.
using UnityEngine;

public class RainCameraController : MonoBehaviour
{
	public float Alpha = 1f;
	private bool playing;

	public void Play()
	{
		playing = true;
	}

	public void Stop()
	{
		playing = false;
	}

	/// <summary>
	/// Would rebuild the drops; there are none.
	/// </summary>
	public void Refresh()
	{
	}
}
