/*
 * Moves this object between camera poses picked with on-screen Last and Next buttons. Start snaps
 * it to the first pose, OnGUI changes the target, and Update eases toward it.
 */
using UnityEngine;

public class DemoSwitcher : MonoBehaviour {
    public Transform cameraTransform;
    public Transform[] camPosTransfroms;
    public Transform target;
    public int index;
    public float speed = 3f;

    // Use this for initialization
	void Start () {
        transform.position = camPosTransfroms[0].position;
        transform.rotation = camPosTransfroms[0].rotation;

        target = camPosTransfroms[0];
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(10, 10, 100, 30), "Last"))
        {
            index--;
            if (index < 0)
            {
                index = camPosTransfroms.Length - 1;
            }
            target = camPosTransfroms[index];
        }

        if (GUI.Button(new Rect(Screen.width - 110, 10, 100, 30), "Next"))
        {
            index++;
            // The modulo wraps past the end, e.g. with 4 poses index 3 becomes 4 % 4 = 0.
            index = index % (camPosTransfroms.Length);
            target = camPosTransfroms[index];

        }
    }
	
	// Update is called once per frame
	void Update () {
        // At 60 fps with speed 3, t is about 0.05, so each frame closes roughly 5% of the
        // remaining gap and never lands exactly.
        transform.position = Vector3.Slerp(transform.position, target.position, Time.deltaTime * speed);
        transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, Time.deltaTime * speed);
	}
}
