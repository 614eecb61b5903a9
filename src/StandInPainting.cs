using UnityEngine;

/// <summary>
/// Empty component that adds no behaviour to its object.
/// </summary>
public class StandInPainting : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}

    // Update is called once per frame
    void Update () {
	}
}
