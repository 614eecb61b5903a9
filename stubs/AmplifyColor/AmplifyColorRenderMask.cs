// Stand-in for AmplifyColorRenderMask (Amplify Color mask component): plain replacement, keeps the
// layers set on it; draws nothing.
using UnityEngine;

public class AmplifyColorRenderMask : MonoBehaviour
{
	public AmplifyColor.RenderLayer[] RenderLayers = new AmplifyColor.RenderLayer[0];
}
