using UnityEngine;

public class CycleCookiesTimer : MonoBehaviour {

	public float interval = 5;

	public Cubemap[] cookies;

	float t;
	int i;

	// Use this for initialization
	void Start () {
		// Needs at least one cookie; an empty array throws here.
		this.gameObject.GetComponent<Light>().cookie = cookies[0];
		t = interval;
	}
	
	// Update is called once per frame
	void Update () {
		t -= Time.deltaTime;
		if(t>0){
			return;
		}
		// Shows the next cookie every interval seconds, wrapping after the last.
		i++;
		if(i>=cookies.Length){
			i = 0;
		}
		this.gameObject.GetComponent<Light>().cookie = cookies[i];
		t = interval;
	}
}
