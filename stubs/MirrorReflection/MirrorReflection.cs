// Stand-in for MirrorReflection (the Unity wiki's planar mirror script): plain replacement, keeps what
// is set on it; renders no reflection.
using UnityEngine;

public class MirrorReflection : MonoBehaviour
{
	public bool dressingRoomOverride;
	private bool dramatic;

	/// <summary>
	/// Would set the mirror's rendering up (dramatic: the cutscene look); kept, nothing is drawn.
	/// </summary>
	public void Setup(bool dramatic)
	{
		this.dramatic = dramatic;
	}
}
