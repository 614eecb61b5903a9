/*
 * Fades a red exit light on or off. TurnLightOn and TurnLightOff cancel any fade in progress,
 * start ToggleLight toward 1 or 0, and at once set the layer to Interactive or Default.
 * ToggleLight waits the given delay, extended by globally paused time, then eases the child Light
 * and the emission from their current value to the target over 0.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomExitLight : MonoBehaviour {
  private DollhouseAPI _api;
  private Coroutine _toggleRoutine;

  void Start() {
    _api = Singleton<DollhouseAPI>.Instance;
  }

  public void TurnLightOn(float duration = 0f) {
    if(!gameObject.activeInHierarchy) {
      return;
    }

    if(_toggleRoutine != null) {
      StopCoroutine(_toggleRoutine);
    }
    // duration is the delay before the fade, not the fade's length. With the default 0, the fade
    // starts in the same frame.
    _toggleRoutine = StartCoroutine(ToggleLight(1f, duration));

    Renderer curRend = GetComponent<Renderer>();
    curRend.gameObject.layer = LayerMask.NameToLayer("Interactive");
  }

  public void TurnLightOff(float duration = 0f) {
    if(!gameObject.activeInHierarchy) {
      return;
    }

    if(_toggleRoutine != null) {
      StopCoroutine(_toggleRoutine);
    }
    _toggleRoutine = StartCoroutine(ToggleLight(0f, duration));  

    Renderer curRend = GetComponent<Renderer>();
    curRend.gameObject.layer = LayerMask.NameToLayer("Default");
  }

  private IEnumerator ToggleLight(float target = 1f, float waitDuration = 10f) {
    float waitT = Time.time;
    while(Time.time - waitT < waitDuration) {
      if(_api.enableGlobalPausing && _api.localPlayer.paused) {
        waitT += Time.deltaTime;
      }

      yield return new WaitForEndOfFrame();
    }

    Renderer meshRenderer = GetComponent<Renderer>();
    Light lightComponent = GetComponentInChildren<Light>();

    float startIntensity = lightComponent.intensity;
    float curIntensity = startIntensity;
    float t = Time.time;
    float animTime = 0.5f;

    while(Time.time - t < animTime) {
      float curVal = (Time.time - t) / animTime;
      curIntensity = Mathfx.Hermite(startIntensity, target, curVal);

      // Emission follows intensity: 0 gives black, 1 full red and 0.5 halfway between.
      meshRenderer.material.SetColor("_EmissionColor", Color.Lerp(Color.black, Color.red, curIntensity));
      lightComponent.intensity = curIntensity;
      
      yield return new WaitForEndOfFrame();
    }

    // The loop's last frame stays short of the target, so both values are set to it exactly here.
    curIntensity = target;
    meshRenderer.material.SetColor("_EmissionColor", Color.Lerp(Color.black, Color.red, curIntensity));
    lightComponent.intensity = curIntensity;
  }
}
