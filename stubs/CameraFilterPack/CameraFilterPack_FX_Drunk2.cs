// Stand-in for CameraFilterPack_FX_Drunk2 (Camera Filter Pack image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class CameraFilterPack_FX_Drunk2 : MonoBehaviour
{
	private bool pulse;
	private float pulseAmplitude;

	public void TogglePulse(bool on)
	{
		pulse = on;
	}

	public void SetPulseAmplitude(float amplitude)
	{
		pulseAmplitude = amplitude;
	}
}
