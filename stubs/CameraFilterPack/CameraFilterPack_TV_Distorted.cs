// Stand-in for CameraFilterPack_TV_Distorted (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_TV_Distorted : MonoBehaviour
{
	public float Distortion;
}
