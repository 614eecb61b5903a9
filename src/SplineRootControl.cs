using UnityEngine;

public class SplineRootControl : MonoBehaviour
{
    public Vector3 currPlayerPos;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Snaps to currPlayerPos every frame, so this object goes wherever that field is set.
        transform.position = currPlayerPos;
    }
}
