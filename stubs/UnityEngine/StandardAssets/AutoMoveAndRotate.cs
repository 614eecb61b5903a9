// Stand-in for UnityStandardAssets.Utility.AutoMoveAndRotate (Unity Standard Assets utility script):
// replacement written from its callers; it really moves and turns its transform every frame.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	public class AutoMoveAndRotate : MonoBehaviour
	{
		/// <summary>
		/// A per-second amount and the space it applies in.
		/// </summary>
		[System.Serializable]
		public class Vector3andSpace
		{
			public Vector3 value;
			public Space space = Space.Self;
		}

		public Vector3andSpace moveUnitsPerSecond = new Vector3andSpace();
		public Vector3andSpace rotateDegreesPerSecond = new Vector3andSpace();

		private void Update()
		{
			transform.Translate(moveUnitsPerSecond.value * Time.deltaTime, moveUnitsPerSecond.space);
			transform.Rotate(rotateDegreesPerSecond.value * Time.deltaTime, rotateDegreesPerSecond.space);
		}
	}
}
