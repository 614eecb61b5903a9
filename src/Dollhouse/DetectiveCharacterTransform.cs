/*
 * A serializable record pairing a name and `KillableCharType` with a scene Transform.
 */
using UnityEngine;

namespace Dollhouse {

	[System.Serializable]
	public class DetectiveCharacterTransform {
		
		public string name;
		public KillableCharType type;
		public Transform target;
	}
}
