// Stand-in for Kino.AnalogGlitch (KinoGlitch image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

namespace Kino
{
	public class AnalogGlitch : MonoBehaviour
	{
		public float scanLineJitter;
		public float horizontalShake;
		public float colorDrift;
	}
}
