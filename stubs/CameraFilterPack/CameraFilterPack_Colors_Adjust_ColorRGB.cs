// Stand-in for CameraFilterPack_Colors_Adjust_ColorRGB (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_Colors_Adjust_ColorRGB : MonoBehaviour
{
	public float Red;
	public float Green;
	public float Blue;
}
