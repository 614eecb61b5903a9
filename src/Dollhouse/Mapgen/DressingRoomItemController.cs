/*
 * Shows or hides the item based on whether the map is the starting chapter. Outside the starting
 * chapter enableInEntryRoom decides, and inside it enableInExitRoom decides. When shown, the
 * object and all child renderers, including inactive ones, are activated, enabled and put on the
 * Interactive layer. DetermineAvailability relies on _api, which is set in Start.
 */
using UnityEngine;

namespace Dollhouse.Mapgen {
  public class DressingRoomItemController : MonoBehaviour {
    private DollhouseAPI _api;

    [SerializeField]
    private bool enableInEntryRoom;

    [SerializeField]
    private bool enableInExitRoom;
    
    private void Start() {
      _api = Singleton<DollhouseAPI>.Instance;
    }

    public void DetermineAvailability() {
      Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

      if(!_api.mapgen.isStartingChapter) {
        if(enableInEntryRoom) {
          gameObject.SetActive(true);
          gameObject.layer = LayerMask.NameToLayer("Interactive");

          foreach(Renderer rend in renderers) {
            rend.enabled = true;
            rend.gameObject.SetActive(true);
            rend.gameObject.layer = LayerMask.NameToLayer("Interactive");
          }
        } else {
          gameObject.SetActive(false);
        }
      } else {
        if(enableInExitRoom) {
          gameObject.SetActive(true);
          gameObject.layer = LayerMask.NameToLayer("Interactive");

          foreach(Renderer rend in renderers) {
            rend.enabled = true;
            rend.gameObject.SetActive(true);
            rend.gameObject.layer = LayerMask.NameToLayer("Interactive");
          }
        } else {
          gameObject.SetActive(false);
        }
      }
    }
  }
}
