using UnityEngine;

public class Rotate : MonoBehaviour {
	public float speed;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Spins about local Y, speed degrees per second.
		transform.Rotate(new Vector3(0, speed*Time.deltaTime, 0));
	}
}
