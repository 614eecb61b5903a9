// Stand-in for CameraFilterPack_TV_BrokenGlass (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_TV_BrokenGlass : MonoBehaviour
{
	public float Broken_Small;
	public float Broken_Medium;
	public float Broken_High;
	public float Broken_Big;
}
