/*
 * Drives a photo-mode overlay. Start registers the component with the DollhouseAPI UI and hides
 * everything. ShowPhotoMode enables the canvas and fades in the panel after half a second, and a
 * timer coroutine later fades out the hint text and disables the canvas. While the panel's alpha
 * is above zero, Update polls the cancel action, and ExitPhotoMode clears the panel and requests
 * the pause menu state. photoTextIEnu holds the running timer so every hide path can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UI Panel for TCP Photo MOde
/// </summary>
public class PhotoModeController : MonoBehaviour {

    private DollhouseAPI _api;

    // Asset Refs //
    [SerializeField]
    private CanvasGroup photoCanvas;
    [SerializeField]
    private Selectable defaultSelect;
    [SerializeField]
    private CanvasGroup photoText;
    [SerializeField]
    private float showDuration = 3f;

    private Canvas rootCanvas;
    /// <summary>
    /// Handle to the running _SubtextTimer. It is kept so that a new show or any hide can stop the
    /// old timer rather than let two run at once.
    /// </summary>
    private IEnumerator photoTextIEnu;


    // Use this for initialization
    void Start() {
        _api = Singleton<DollhouseAPI>.Instance;
        _api.UI.photo = this;
        // row Assetrefs
        rootCanvas = GetComponent<Canvas>();
        rootCanvas.enabled = false;

        // config UI
        if (photoCanvas != null) {
            photoCanvas.alpha = 0f;
            photoCanvas.interactable = false;
            photoCanvas.blocksRaycasts = false;
        }

        // setup timer
        if (photoText != null) {
            photoText.alpha = 0f;
            photoText.interactable = false;
            photoText.blocksRaycasts = false;
        }
        if (photoTextIEnu != null) { StopCoroutine(photoTextIEnu); photoTextIEnu = null; }
    }

    public void ShowPhotoMode() {
        rootCanvas.enabled = true;
        // The panel becomes interactive only after this delay, while the hint text at the end of
        // this method appears at once.
        StartCoroutine(_DelayedShow());
        

        // Request photo have button disable color changeon exit (until move?)
        var select = EventSystem.current.currentSelectedGameObject;
        if (select != null) {
            // Sends a pointer-exit to the previously selected control so its highlight is dropped
            // before the default control takes selection.
            select.GetComponent<Selectable>().OnPointerExit(null);
        }

        // scen trans, may need delay
        if (defaultSelect != null ) {
            defaultSelect.Select();
        }

        // Happens instantly
        Cursor.visible = false;

        if (photoText != null) {
            photoText.alpha = 1f;
        }       
    }

    IEnumerator _DelayedShow() {
        yield return new WaitForSeconds(0.5f);

        if (photoCanvas != null) {
            photoCanvas.alpha = 1f;
            photoCanvas.interactable = true;
            photoCanvas.blocksRaycasts = true;
        }

        if (photoTextIEnu != null) { StopCoroutine(photoTextIEnu); }
        photoTextIEnu = _SubtextTimer();
        StartCoroutine(photoTextIEnu);
    }

    IEnumerator _SubtextTimer() {
        yield return new WaitForSeconds(showDuration);

        if (photoText != null) {
            float duration = 0.5f;
            float timer = Time.time + duration;
            while (timer >= Time.time) {
                // Progress is (Time.time - start) / 0.5, running from 0 to 1. At the start alpha
                // is 1, and after 0.25 s SmoothStep gives 0.5. The loop stops once Time.time
                // passes timer.
                photoText.alpha = Mathf.SmoothStep(1f, 0f, ((Time.time + duration) - timer) / duration);
                yield return new WaitForEndOfFrame();
            }
            photoText.alpha = 0f;
        }
        // code for after the wait is over

        rootCanvas.enabled = false;
    }

    /// <summary>
    /// Hides the panel and stops the timer, but it leaves the canvas enabled and the hint text's
    /// alpha unchanged and requests no state change, unlike ExitPhotoMode.
    /// </summary>
    public void HidePhotoMode() {
        if (photoCanvas != null) {
            photoCanvas.alpha = 0f;
            photoCanvas.interactable = false;
            photoCanvas.blocksRaycasts = false;
        }
        if (photoTextIEnu != null) { StopCoroutine(photoTextIEnu); photoTextIEnu = null; }
    }

    private void ExitPhotoMode() {
        // This check makes exit do nothing when the panel is already hidden, so the submit and
        // deselect handlers request the pause menu only while photo mode is showing.
        if (photoCanvas.alpha > 0f) {
            if (photoCanvas != null) {
                photoCanvas.alpha = 0f;
                photoCanvas.interactable = false;
                photoCanvas.blocksRaycasts = false;
            }
            if (photoTextIEnu != null) { StopCoroutine(photoTextIEnu); photoTextIEnu = null; }
            if (photoText != null) { photoText.alpha = 0f; }
            rootCanvas.enabled = false;

            // and set game state appropriately
            _api.localPlayer.StartInGameMenu.Invoke(Dollhouse.GameState.PauseMenu);
        }
    }

    // Update is called once per frame
    void Update() {
        if (photoCanvas.alpha > 0f) {
            ControllerCheck();
        }
    }

    void ControllerCheck() {
        // back button
        if (_api.playerActions.Cancel.WasReleased) {
            // return to Main pause Menu
            ExitPhotoMode();
        }
    }

    // UIMediator Related
    // ------------------

    public void OnPhotoModeSubmit() {
        ExitPhotoMode();
    }


    // Exits photo mode and returns to parent
    public void OnPhotoModeDeselect() {
        ExitPhotoMode();
    }

}
