using UnityEngine;

public class BurnDissolveController : MonoBehaviour {
	Material mat;
	float startTime;

	public float burnSpeed = 1.0f; //in units per second on DIstance Field Function

	// Use this for initialization
	void Start () {
		mat = GetComponent<Renderer>().material;
		mat.SetFloat("_Cutoff", 1.0f);
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKey(KeyCode.T)){
			startTime = Time.time;
		}
		if(startTime > 0.0f){
			// Holding T restarts the burn every frame. After release, the cutoff falls from 1 to 0
			// over 1/burnSpeed seconds.
			float Cutoff = Mathf.Clamp((Time.time - startTime) * burnSpeed, 0.0f, 1.0f);
			mat.SetFloat("_Cutoff", (1.0f - Cutoff));
		}
	}
}
