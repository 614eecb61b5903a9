// Stand-in for VolumetricFogAndMist.VolumetricFog (Volumetric Fog & Mist image effect): plain
// replacement, keeps what is set on it; draws nothing.
using UnityEngine;

namespace VolumetricFogAndMist
{
	public class VolumetricFog : MonoBehaviour
	{
		public GameObject character;
		public float alpha;
		public float baselineHeight;
		public float height;
		public float fogVoidFallOff;
		public float fogVoidRadius;
		public float stepping;
		public int downsampling;
		public float timeBetweenTextureUpdates;
		public int updateTextureSpread;
		public float turbulenceStrength;
		public float noiseScale;
		public Color color;
		public Vector3 windDirection;
		public float speed;
	}
}
