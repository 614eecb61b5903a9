/*
 * On Start, assigns the DollhouseAPI singleton's UI target camera as this object's Canvas world
 * camera.
 */
using UnityEngine;
using Bolt;

public class CanvasTargetCameraController : MonoBehaviour
{
	Canvas canvas;

	private void Start()
	{
	    DollhouseAPI _api = Singleton<DollhouseAPI>.Instance;

		canvas = GetComponent<Canvas>();

		canvas.worldCamera = _api.UI.uiTargetCam;
	}
}
