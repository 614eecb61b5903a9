/*
 * Cycles a TV through a list of channel textures when the down-arrow key is released, playing a
 * short glitch animation on each change. Update applies a 0.1-second debounce, IncrementChannel
 * advances and wraps the index, and one coroutine at a time animates the screen material and the
 * child backlight.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse {
  public class TrailerTvController : MonoBehaviour {
    [SerializeField]
    private Renderer tvScreen;
    [SerializeField]
    private Texture2D defaultTex;
    [SerializeField]
    private Texture2D[] chanTexs;

    private int curChanId;
    private Light tvBackLight;

    private float debounceDuration = 0.1f;
    private float lastChangedChannel;

    private void Start() {
      // The backlight stays dark until the first channel change.
      tvBackLight = GetComponentInChildren<Light>();
      tvBackLight.intensity = 0.0f;

      tvScreen.material.SetTexture("_MainTex", defaultTex);
    }

    private void Update() {
      if (Time.time - lastChangedChannel > debounceDuration) {
        if (Input.GetKeyUp(KeyCode.DownArrow)) {
          IncrementChannel();
        }
      }
    }

    private void IncrementChannel() {
      // The debounce timestamp is set even when there are no channel textures.
      lastChangedChannel = Time.time;

      if (chanTexs.Length == 0) {
        return;
      }

      curChanId++;

      // Wraps past the last texture to 0; with three textures, successive presses give 1, 2, 0, 1.
      if (curChanId >= chanTexs.Length) {
        curChanId = 0;
      }

      // A new change replaces any animation still running, so each one starts again from the
      // default texture.
      if (changeChanIenu != null) {
        StopCoroutine(changeChanIenu);
      }

      changeChanIenu = _ChangeChannelAnimations();

      StartCoroutine(changeChanIenu);
    }

    private IEnumerator changeChanIenu;

    private IEnumerator _ChangeChannelAnimations() {
      tvScreen.material.SetTexture("_MainTex", defaultTex);

      // The default texture shows for 0.02 seconds between channels.
      yield return new WaitForSeconds(0.02f);

      tvScreen.material.SetTexture("_MainTex", chanTexs[curChanId]);

      tvScreen.material.SetFloat("_OffsetPosY", Random.Range(-0.8f, 0.8f));

      var animDuration = 0.35f;

      var startTime = Time.time;

      while (Time.time - startTime < animDuration) {
        var curVal = tvScreen.material.GetFloat("_OffsetPosY");

        // Each frame moves the offset toward zero by a random part of itself, never crossing zero.
        if (curVal > 0) {
          tvScreen.material.SetFloat("_OffsetPosY", curVal - Random.Range(0, curVal));
        } else if (curVal < 0) {
          tvScreen.material.SetFloat("_OffsetPosY", curVal + Random.Range(0, -curVal));
        }

        // Distortion ramps linearly from 20 to 1000 over the 0.35 seconds.
        var progress = Mathf.Lerp(20, 1000, (Time.time - startTime) / animDuration);

        tvScreen.material.SetFloat("_OffsetDistortion", progress);

        // Brightness is the squared closeness of the offset to zero: an offset of 0.5 gives 0.25,
        // an offset of 0 gives 1.
        var targetBrightness = Mathf.Pow(1 - Mathf.Abs(curVal), 2);

        tvBackLight.intensity = targetBrightness;

        tvScreen.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(targetBrightness));

        yield return new WaitForEndOfFrame();
      }

      // Settles on the end values whatever the last frame reached.
      tvScreen.material.SetFloat("_OffsetDistortion", 1000);
      tvScreen.material.SetFloat("_OffsetPosY", 0);
      tvBackLight.intensity = 1;
      tvScreen.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(1));

      changeChanIenu = null;
    }
  }
}
