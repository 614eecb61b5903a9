// Stand-in for AmplifyColor.RenderLayer (Amplify Color): plain replacement, a layer mask and the color it masks with.
using UnityEngine;

namespace AmplifyColor
{
	public struct RenderLayer
	{
		public LayerMask mask;
		public Color color;

		public RenderLayer(LayerMask mask, Color color)
		{
			this.mask = mask;
			this.color = color;
		}
	}
}
