/*
 * Switches the player's rotate input between the mouse default and the right stick, depending on
 * whether InControl reports an active device, and hides the cursor while a controller is in use.
 */
using UnityEngine;
using System.Collections;

public class MouseCheck : MonoBehaviour {

    private DollhouseAPI _api;

    //Controller Mode switch
    [SerializeField]
    private bool isController = false;
    private bool isConnected = true;
	// Use this for initialization
	private IEnumerator Start ()
    {
        if(_api == null)
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }
        // Waits frame by frame until playerActions exists, then starts with the mouse rotate
        // binding.
        while (_api.playerActions == null)
        {
            yield return new WaitForEndOfFrame();
        }

        _api.playerActions.Rotate = _api.playerActions.RotateDefault;
        // An "InvertY" pref of 1 inverts the Y axis; a missing pref means not inverted.
        _api.playerActions.Rotate.InvertYAxis = PlayerPrefs.GetInt("InvertY", 0) == 1 ? true : false;


        // Starting in mouse mode means the first check switches to the stick at once if a device
        // is already active.
        isController = false;
        isConnected = true;

        ControllerActiveCheck();
    }
	
	private void Update ()
    {
        ControllerActiveCheck();
	}

    private void ControllerActiveCheck()
    {
        // A device named "None" means no controller. Bindings are changed only when the mode
        // flips, as tracked by isController, not on every frame.
        if (InControl.InputManager.ActiveDevice.Name == "None")
            {
                if (isController)
                {
                    //rotate input changes
                    _api.playerActions.Rotate = _api.playerActions.RotateDefault;
                    _api.playerActions.Rotate.InvertYAxis = PlayerPrefs.GetInt("InvertY", 0) == 1 ? true : false;
                    isController = false;
                    _api.interactionController.inputModule.allowMouseInput = true;

                    // The cursor is shown again only when it is not locked.
                    if (Cursor.lockState == CursorLockMode.None)
                    {
                        Cursor.visible = true;
                    }
                }
            }
            else if (!isController)  //check if controller just connected
            {
                //rotate input changes
                _api.playerActions.Rotate = _api.playerActions.RStickAxis;
                _api.playerActions.Rotate.InvertYAxis = PlayerPrefs.GetInt("InvertY", 0) == 1 ? true : false;
                isController = true;
                _api.interactionController.inputModule.allowMouseInput = false;
            }


            /*** Mouse Cursor ***/
            if (isController)
            {
                // Hidden again every frame while in controller mode, so other code cannot bring it
                // back.
                Cursor.visible = false;
            }
    }
}
