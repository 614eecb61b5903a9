/*
 * Turns on every listed light whenever any collider enters this trigger, with no check on which
 * collider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse {
  public class FinalRoomLightController : MonoBehaviour {
    [SerializeField]
    private List<LightController> lights;

    void OnTriggerEnter(Collider other) {
      foreach(LightController cur in lights) {
        cur.LightsOn();
      }
    }
  }
}
