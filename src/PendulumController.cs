/*
 * Rocks the object about its local z axis around its starting rotation.
 */
using UnityEngine;

public class PendulumController : MonoBehaviour {
	private Quaternion defaultRot;
	private float curRot;
		void Start () {
			defaultRot = this.transform.localRotation;
		}
		
		// Update is called once per frame
		void Update () {
			// Swings ±6 degrees, one full cycle every 2 seconds.
			curRot = 6 * Mathf.Sin(Time.time * Mathf.PI);
			this.transform.localRotation = defaultRot * Quaternion.AngleAxis(curRot, Vector3.forward);
		}
}
