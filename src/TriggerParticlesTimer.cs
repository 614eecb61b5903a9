using UnityEngine;

public class TriggerParticlesTimer : MonoBehaviour {

	public float delay;
	public float interval;
	float t;

	// Use this for initialization
	void Start () {
		t = delay;
	}
	
	// Update is called once per frame
	void Update () {
		t -= Time.deltaTime;
		if(t>0){
			return;
		}
		// Stopping first restarts the burst even while it is playing.
		this.gameObject.GetComponent<ParticleSystem>().Stop();
		this.gameObject.GetComponent<ParticleSystem>().Play();

		if(this.gameObject.GetComponent<AudioSource>()!=null){
			this.gameObject.GetComponent<AudioSource>().Play ();
		}
		// First burst after delay, then every interval seconds.
		t = interval;
	}
}
