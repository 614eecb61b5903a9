using UnityEngine;

// Turns on DepthTextureMode.Depth for the main camera.

public class SetDepthCamera : MonoBehaviour {

	void Start()
	{	
		// Null when no enabled camera is tagged MainCamera.
		if (Camera.main == null)
			return;

		// Assignment overwrites any other depth texture flags already set.
		Camera.main.depthTextureMode = DepthTextureMode.Depth;
	}
	
	void Update () {
		
	}
}
