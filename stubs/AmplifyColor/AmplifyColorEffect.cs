// Stand-in for AmplifyColorEffect (Amplify Color image effect): plain replacement, keeps what is set on it; draws nothing.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public float BlendAmount;
	public float Exposure = 1f;
}
