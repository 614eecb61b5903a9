// Stand-in for UnityStandardAssets.ImageEffects.BlurOptimized (Unity Standard Assets image effect):
// plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public float blurSize;
	}
}
