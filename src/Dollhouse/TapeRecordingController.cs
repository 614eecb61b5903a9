/*
 * Drives a pickup tape that glows while focused and, once interacted with, runs one of three
 * pickup routines chosen by its serialized type. Start caches the child renderers, colliders and
 * the Rigidbody, and the later methods work on those cached values, so they depend on Start having
 * run. Interact sets a one-way flag, awards experience and dispatches by type. The final-level and
 * Emily routines run as coroutines that destroy the object when they finish. Focus and Unfocus
 * share one emission fade coroutine through lerpIenu and the curEmission value it animates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dollhouse {
  public class TapeRecordingController : MonoBehaviour {
    [SerializeField]
    private TapeRecordingType type;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float minGlowVal;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float maxGlowVal = 0.5f;

    [SerializeField]
    private Transform reelRight;
    [SerializeField]
    private Transform reelLeft;

    /// <summary>
    /// Replaced in Start with the whole child hierarchy; until then the empty lists make every loop
    /// over them do nothing.
    /// </summary>
    private List<Renderer> childRenderers = new List<Renderer>();
    private List<Collider> childColliders = new List<Collider>();
    private Rigidbody rig;

    private DollhouseAPI _api;

    /// <summary>
    /// Set on the first Interact and never cleared, so each tape can be picked up only once.
    /// </summary>
    private bool pickedUp;

    /// <summary>
    /// Shared by successive fades, so a new fade starts from wherever the previous one stopped.
    /// </summary>
    private float curEmission = 0.1f;

    /// <summary>
    /// First cached renderer, or null when Start found none or has not run yet.
    /// </summary>
    public Renderer recRenderer {
      get {
        if (childRenderers.Count == 0) {
          return null;
        }

        return childRenderers[0];
      }
    }

    private void Start() {
      _api = Singleton<DollhouseAPI>.Instance;

      // GetComponentsInChildren also returns components on this object itself, and by default
      // skips inactive children.
      childRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
      childColliders = new List<Collider>(GetComponentsInChildren<Collider>());
      rig = GetComponent<Rigidbody>();
    }

    public void Interact(BoltEntity playerEntity) {
      if (pickedUp) {
        return;
      }

      pickedUp = true;

      _api.statsManager.AddToExp(25);

      // Each branch runs its own routine; the experience award above and the steps below run for
      // every type.
      switch (type) {
        case TapeRecordingType.FinalLevel:
          PickupFinalLevel();
          break;
        case TapeRecordingType.Emily:
          PickupEmily();
          break;
        case TapeRecordingType.Epilogue:
          PickupEpilogue();
          break;
      }

      if (_api.gameManager.IsSinglePlayer) {
        _api.saveWrapper.pickupsCollected[7] = true;
      }

      _api.UI.hudDisplay.HideMessageHintLine();
    }

    private void PickupFinalLevel() {
      StartCoroutine(FinalLevelCoroutine());
    }

    private IEnumerator FinalLevelCoroutine() {
      // A killedCount below 1 takes the longer path: the tape moves to the Default layer, the
      // other current tapes are hidden and a ten-second line plays before the monster toggle;
      // otherwise the toggle happens at once.
      if (_api.swarmManager.killedCount < 1) {
        foreach (var childCollider in childColliders) {
          childCollider.gameObject.layer = LayerMask.NameToLayer("Default");
        }

        foreach (var childRenderer in childRenderers) {
          childRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        }

        foreach (var tape in _api.pickups.CurTapePickups) {
          // The current tape is skipped so its own pickup does not hide it here.
          if (tape == this) {
            continue;
          }

          tape.Hide();
        }

        _api.subtitles.PlayWithAudioEffect("finalLevelFirstTape");

        var startTime = Time.time;

        // Each paused frame pushes startTime forward, so only unpaused time counts; a 3-second
        // pause ends the wait 13 seconds after it began.
        while (Time.time - startTime < 10) {
          if (_api.enableGlobalPausing && _api.localPlayer.paused) {
            startTime += Time.deltaTime;
          }

          yield return new WaitForEndOfFrame();
        }
      }

      _api.swarmManager.ToggleKillMonster(true, false);

      _api.UI.hudDisplay.InterestIndicatorRemove(transform);

      Destroy(gameObject);
    }

    private void PickupEmily() {
      // The check keeps emilyTapeCollected free of duplicate themes, so its count is the number of
      // distinct themes collected.
      if (!_api.saveWrapper.emilyTapeCollected.Contains(_api.mapgen.CurMapTheme)) {
        _api.saveWrapper.emilyTapeCollected.Add(_api.mapgen.CurMapTheme);
      }

      // Because of the == check, the achievement call fires on any pickup that leaves the list at
      // exactly seven themes.
      if (_api.saveWrapper.emilyTapeCollected.Count == 7) {
        _api.statsManager.UnlockAchievement(AchievementType.POISONED_MEMORIES);
      }

      StartCoroutine(MusicCoroutine());
    }

    private void PickupEpilogue() {
      _api.subtitles.PlayTargetAudio("memlinefinal");

      foreach (var childCollider in childColliders) {
        childCollider.gameObject.layer = LayerMask.NameToLayer("Default");
      }

      foreach (var childRenderer in childRenderers) {
        childRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
      }
    }

    private IEnumerator MusicCoroutine() {
      // Hidden rather than destroyed, because this coroutine runs on this object and must keep
      // going until the audio ends.
      Hide();

      // The prefab loads asynchronously and is polled once per frame until it is ready.
      var request = Resources.LoadAsync<GameObject>("Prefabs/StaticEmilyPrefab");

      while (!request.isDone) {
        yield return new WaitForEndOfFrame();
      }

      var emilyPrefab = request.asset as GameObject;

      var curNode = _api.mapgen.GetMapNode(transform.position);

      List<Mapgen.NavNode> clearSpaces;

      // Inside a room every nav node of that room is a candidate; elsewhere the candidates are the
      // current node's own nodes plus those of each connected hall.
      if (curNode.type == Mapgen.NodeType.Room) {
        clearSpaces = curNode.containedInRoom.model.navNodes;
      } else {
        // Copied first so AddRange below does not grow the current node's own model list.
        clearSpaces = new List<Mapgen.NavNode>(curNode.model.navNodes);

        foreach (var nn in curNode.connected) {
          if (nn.to.type == Mapgen.NodeType.Hall) {
            clearSpaces.AddRange(nn.to.model.navNodes);
          }
        }
      }

      // Keeps only nodes more than 12 units from PerspectivePosition; if none remain, nothing is
      // spawned.
      clearSpaces = clearSpaces.Where(n => Vector3.Distance(n.transform.position, _api.optimizer.PerspectivePosition) > 12).ToList();

      if (clearSpaces.Count > 0) {
        var spawnTransform = clearSpaces[Random.Range(0, clearSpaces.Count)].transform;

        // Subtracting Vector3.down * 8 places the instance 8 units above the chosen node.
        var emilyInstance = Instantiate(emilyPrefab, spawnTransform.position - (Vector3.down * 8), Quaternion.Euler(0, 0, 0));
        emilyInstance.transform.forward = _api.optimizer.PerspectivePosition - spawnTransform.position;
        emilyInstance.transform.SetParent(_api.mapgen.mapRootTransform);
      }

      var id = string.Empty;

      // Each of the seven handled themes maps to its own subtitle line id.
      switch (_api.mapgen.CurMapTheme) {
        case Mapgen.MapThemeType.Hedge:
          id = "youngEmilyTapeHedge";
          break;
        case Mapgen.MapThemeType.House:
          id = "youngEmilyTapeHome";
          break;
        case Mapgen.MapThemeType.Hotel:
          id = "youngEmilyTapeHotel";
          break;
        case Mapgen.MapThemeType.Hospital:
          id = "youngEmilyTapeHospital";
          break;
        case Mapgen.MapThemeType.Hollywood:
          id = "youngEmilyTapeFilm";
          break;
        case Mapgen.MapThemeType.Hallway:
          id = "youngEmilyTapeLobby";
          break;
        case Mapgen.MapThemeType.Hoosegow:
          id = "youngEmilyTapePrison";
          break;
      }

      _api.subtitles.PlayWithAudioEffect(id);

      // Holds until the subtitle audio is done and also while the game is globally paused, so the
      // object is not destroyed mid-pause.
      while (!_api.subtitles.IsDonePlayingEffect ||
             (_api.enableGlobalPausing && _api.localPlayer.paused)) {
        yield return new WaitForEndOfFrame();
      }

      Destroy(gameObject);
    }

    public void Focus() {
      _api.UI.hudDisplay.ShowMessageHint("tapeRecFocus");

      // Stopping any running fade first keeps two coroutines from writing curEmission at once.
      if (lerpIenu != null) {
        StopCoroutine(lerpIenu);
      }

      lerpIenu = LerpMeshEmission(maxGlowVal);

      StartCoroutine(lerpIenu);
    }

    public void Unfocus() {
      _api.UI.hudDisplay.HideMessageHintLine();

      if (lerpIenu != null) {
        StopCoroutine(lerpIenu);
      }

      lerpIenu = LerpMeshEmission(minGlowVal);

      StartCoroutine(lerpIenu);
    }

    public void Hide() {
      foreach (var childRenderer in childRenderers) {
        childRenderer.enabled = false;
      }

      foreach (var childCollider in childColliders) {
        childCollider.enabled = false;
      }

      // Made kinematic so the hidden tape is no longer moved by physics.
      rig.isKinematic = true;

      var outlineController = GetComponentInChildren<OutlineController>(true);

      if (outlineController) {
        outlineController.gameObject.SetActive(false);
      }
    }

    public void Show() {
      foreach (var childRenderer in childRenderers) {
        childRenderer.enabled = true;
      }

      foreach (var childCollider in childColliders) {
        childCollider.enabled = true;
      }

      rig.isKinematic = false;

      // Searching with includeInactive true lets Show find the outline again after Hide has
      // deactivated it.
      var outlineController = GetComponentInChildren<OutlineController>(true);

      if (outlineController) {
        outlineController.gameObject.SetActive(true);
      }
    }

    private IEnumerator lerpIenu;

    private IEnumerator LerpMeshEmission(float lerpTarget) {
      var _propBlock = new MaterialPropertyBlock();

      // Each frame closes a deltaTime * 5 share of the gap; at 0.02 s per frame a fade from 0.1 to
      // 0.5 goes to 0.14, then 0.176, and so on until within 0.01.
      while (Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
        curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);

        foreach (var childRenderer in childRenderers) {
          // Reading the block first keeps the renderer's other property overrides and only
          // replaces the emission colour.
          childRenderer.GetPropertyBlock(_propBlock);
          _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
          childRenderer.SetPropertyBlock(_propBlock);
        }

        yield return new WaitForEndOfFrame();
      }

      // Snaps exactly to the target once within 0.01 and writes it one last time.
      curEmission = lerpTarget;

      foreach (var childRenderer in childRenderers) {
        childRenderer.GetPropertyBlock(_propBlock);
        _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
        childRenderer.SetPropertyBlock(_propBlock);
      }

      // Cleared so Focus and Unfocus see no fade in progress.
      lerpIenu = null;
    }
  }
}
