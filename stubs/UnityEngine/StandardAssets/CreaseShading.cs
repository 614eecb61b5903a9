// Stand-in for UnityStandardAssets.ImageEffects.CreaseShading (Unity Standard Assets image effect):
// plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class CreaseShading : MonoBehaviour
	{
		public float intensity;
		public Shader creaseApplyShader;
	}
}
