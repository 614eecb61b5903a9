// Stand-in for CameraFilterPack_Vision_Warp2 (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_Vision_Warp2 : MonoBehaviour
{
	public float Value;
}
