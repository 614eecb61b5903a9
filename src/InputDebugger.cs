/*
 * Inspector-toggled debugging helper that logs raw input and UI selection state to the Unity
 * console. Update runs three checks every frame, each gated by its own public flag. Axis logging
 * keeps running for as long as inputTest stays set. The selectable listing and the event-system
 * dump are one-shot: each clears its flag after a single run, so ticking the box in the inspector
 * prints once. The checks share no state beyond these flags.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputDebugger : MonoBehaviour {

    /// <summary>
    /// While true, axis values are logged on every frame in which input passes the thresholds in
    /// InputTest.
    /// </summary>
    public bool inputTest;
    /// <summary>
    /// One-shot trigger: set it true to print the selectable hierarchy once, and ListAllSelectables
    /// resets it.
    /// </summary>
    public bool listSelectables = false;
    /// <summary>
    /// One-shot trigger for logging EventSystem.current, reset by DisplaySelectable.
    /// </summary>
    public bool displayCurrentSelectable = false;

    /// <summary>
    /// The call order only decides the order of console output, and each call returns immediately
    /// when its flag is off.
    /// </summary>
    void Update() {
        InputTest();
        ListAllSelectables();
        DisplaySelectable();
    }

    private void InputTest() {
        if (inputTest) {
            // Each axis name must be defined in the Input Manager, because GetAxis throws for
            // unknown names. Mouse axes log any nonzero delta, so even tiny movement appears.
            if (Input.GetAxis("mouse x") != 0f) {
                Debug.Log("[" + Time.time + "] Mouse x moved " + Input.GetAxis("mouse x"));
            }

            if (Input.GetAxis("mouse y") != 0f) {
                Debug.Log("[" + Time.time + "] Mouse y moved " + Input.GetAxis("mouse y"));
            }

            // Joystick axes use a 0.1 dead zone on magnitude, so a reading of -0.05 is skipped and
            // -0.2 is logged. The same check repeats for analog axes 0 through 19.
            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 0")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A0 moved " + Input.GetAxis("joystick 1 analog 0"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 1")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A1 moved " + Input.GetAxis("joystick 1 analog 1"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 2")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A2 moved " + Input.GetAxis("joystick 1 analog 2"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 3")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A3 moved " + Input.GetAxis("joystick 1 analog 3"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 4")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A4 moved " + Input.GetAxis("joystick 1 analog 4"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 5")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A5 moved " + Input.GetAxis("joystick 1 analog 5"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 6")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A6 moved " + Input.GetAxis("joystick 1 analog 6"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 7")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A7 moved " + Input.GetAxis("joystick 1 analog 7"));
            }
            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 8")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A8 moved " + Input.GetAxis("joystick 1 analog 8"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 9")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A9 moved " + Input.GetAxis("joystick 1 analog 9"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 10")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A10 moved " + Input.GetAxis("joystick 1 analog 10"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 11")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A11 moved " + Input.GetAxis("joystick 1 analog 11"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 12")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A12 moved " + Input.GetAxis("joystick 1 analog 12"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 13")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A13 moved " + Input.GetAxis("joystick 1 analog 13"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 14")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A14 moved " + Input.GetAxis("joystick 1 analog 14"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 15")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A15 moved " + Input.GetAxis("joystick 1 analog 15"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 16")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A16 moved " + Input.GetAxis("joystick 1 analog 16"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 17")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A17 moved " + Input.GetAxis("joystick 1 analog 17"));
            }
            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 18")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A18 moved " + Input.GetAxis("joystick 1 analog 18"));
            }

            if (Mathf.Abs(Input.GetAxis("joystick 1 analog 19")) > 0.1) {
                Debug.Log("[" + Time.time + "] J1A19 moved " + Input.GetAxis("joystick 1 analog 19"));
            }
            // Horizontal and Vertical are the combined virtual axes, filtered by the same 0.1
            // magnitude threshold.
            if (Mathf.Abs(Input.GetAxis("Horizontal")) > 0.1) {
                Debug.Log("[" + Time.time + "] Horizontal moved " + Input.GetAxis("Horizontal"));
            }
            if (Mathf.Abs(Input.GetAxis("Vertical")) > 0.1) {
                Debug.Log("[" + Time.time + "] Vertical moved " + Input.GetAxis("Vertical"));
            }
        }

    }

    private void ListAllSelectables() {
        if (listSelectables) {
            int count = 0;
            string hierarchy = string.Empty;
            // Walks every Selectable in Selectable.allSelectables, printing one line for each,
            // then prints a total count.
            foreach (var element in Selectable.allSelectables) {
                hierarchy = string.Empty;
                hierarchy = element.name;
                // Prepends ancestor names up to the root. For example, a button OK under Panel
                // under Canvas yields Canvas > Panel > OK.
                for (Transform t = element.transform; t != null && t.parent != null; t = t.parent) {
                    hierarchy = t.parent.name + " > " + hierarchy;
                }
                Debug.Log(hierarchy);
                count++;
            }
            Debug.Log(count + " selectable elements found!");
            // Clearing the flag stops the list from being reprinted on every frame.
            listSelectables = false;
        }
    }

    private void DisplaySelectable() {
        if (displayCurrentSelectable) {
            // Cleared before logging so the dump happens once per toggle.
            displayCurrentSelectable = false;
            // Logs the EventSystem object itself, and EventSystem.current is null when no
            // EventSystem is active.
            Debug.Log(EventSystem.current);
        }
    }
}
