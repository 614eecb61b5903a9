using UnityEngine;

public class UICameraController : MonoBehaviour
{
    private AudioListener listener;
    private Camera uiCamera;
    // Start is called before the first frame update
    void Start()
    {
        uiCamera = GetComponent<Camera>();
        
        listener = GetComponent<AudioListener>();
        
    }

    // Update is called once per frame
    void Update()
    {
        // Turns off this listener while another main camera has its own listener, so that only one
        // listener is active.
        if(Camera.main != null && Camera.main != uiCamera){
            AudioListener camListener = Camera.main.GetComponent<AudioListener>();
            if(camListener != null)
            {
                listener.enabled = false;
            }
        }
        else
        {
            // Turns on again when there is no other main camera, or when this camera is the main
            // one.
            listener.enabled = true;
        }
    }
}
