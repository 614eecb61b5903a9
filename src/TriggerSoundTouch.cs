using UnityEngine;

public class TriggerSoundTouch : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Needs a collider; plays only if an AudioSource exists.
	/// </summary>
	void OnMouseDown () {
		if(this.gameObject.GetComponent<AudioSource>()!=null){
			this.gameObject.GetComponent<AudioSource>().Play ();
		}
	}
}
