/*
 * Any key press clears input, turns the HUD and pause canvases on, and removes this splash object.
 */
using UnityEngine;

public class MenuFireSplash : MonoBehaviour 
{
	public Canvas hudCanvas;
	public Canvas pauseCanvas;

	// Update is called once per frame
	void Update () 
	{
		if (Input.anyKeyDown)
		{
			Input.ResetInputAxes();
			DeleteAll();
		}
	}

	public void DeleteAll()
	{
		hudCanvas.enabled = true;
		pauseCanvas.enabled = true;
		Destroy(gameObject);
	}
}
