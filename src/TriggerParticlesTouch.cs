using UnityEngine;

public class TriggerParticlesTouch : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Needs a collider to receive clicks; sound is optional.
	/// </summary>
	void OnMouseDown () {
		// Stopping first restarts the burst even while it is playing.
		this.gameObject.GetComponent<ParticleSystem>().Stop();
		this.gameObject.GetComponent<ParticleSystem>().Play();

		if(this.gameObject.GetComponent<AudioSource>()!=null){
			this.gameObject.GetComponent<AudioSource>().Play ();
		}
	}
}
