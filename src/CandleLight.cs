using UnityEngine;

/// <summary>
/// Shifts the light's colour between warm tones every 0.05 seconds.
/// </summary>
public class CandleLight : MonoBehaviour {
	private float delay;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		delay -= Time.deltaTime;
		if(delay>0){
			return;
		}

		// Green ranges 0.7 to 1.0; red and blue stay fixed.
		GetComponent<Light>().color = new Color(1, 0.7f + Mathf.Sin(Time.time*10)*0.15f + 0.15f, 0.35f);
		delay = 0.05f;
	}
}
