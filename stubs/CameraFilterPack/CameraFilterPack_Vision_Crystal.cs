// Stand-in for CameraFilterPack_Vision_Crystal (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_Vision_Crystal : MonoBehaviour
{
	public float Value;
	public float X;
	public float Y;
}
