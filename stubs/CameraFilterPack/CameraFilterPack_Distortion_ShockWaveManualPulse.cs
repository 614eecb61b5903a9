// Stand-in for CameraFilterPack_Distortion_ShockWaveManualPulse (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_Distortion_ShockWaveManualPulse : MonoBehaviour
{
	public float PosX;
	public float PosY;

	/// <summary>
	/// Would start one shock wave from (PosX, PosY); nothing is drawn.
	/// </summary>
	public void Pulse()
	{
	}
}
