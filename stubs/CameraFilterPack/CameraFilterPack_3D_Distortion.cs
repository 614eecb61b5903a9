// Stand-in for CameraFilterPack_3D_Distortion (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_3D_Distortion : MonoBehaviour
{
	public float _FixDistance;
}
