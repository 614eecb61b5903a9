// Stand-in for CameraFilterPack_OldFilm_Cutting2 (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_OldFilm_Cutting2 : MonoBehaviour
{
	public float Speed;
}
