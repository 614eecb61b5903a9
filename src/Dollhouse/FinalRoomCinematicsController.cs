/*
 * Runs the final room's boss cutscene and its level-entry steps. If DoneCutscenes is already set,
 * StartSequence jumps to the end state: the door is enabled and used, every light except the table
 * light turns on, flames play and the camera is released. Otherwise it plays the full timeline: a
 * forced look, a long wait, flicker and explosion, the door, a dialogue line, lights off and a
 * radio line. OnLevelEntered plays an entry line and, once subtitles finish, shows the objective
 * and the tape pickups again. Every timed wait is extended while the game is globally paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;

namespace Dollhouse {
  public class FinalRoomCinematicsController : MonoBehaviour {
    [SerializeField]
    private AudioSource finalStartSfx;

    [SerializeField]
    private ParticleSystem exposionSystem;

    [SerializeField]
    private ParticleSystem flameSystem;

    [SerializeField]
    private LightController tableLight;

    [SerializeField]
    private Transform lookTarget;

    [SerializeField]
    private Transform lookAtDoorTarget;

    [SerializeField]
    private string lookAtDoorDialogueId;

    [SerializeField]
    private string roseRadioDialogueId;

    [SerializeField]
    private string levelEnteredDialogueId;

    private DollhouseAPI _api;
    private RoomModelController roomModelController;

    private void Start() {
      _api = Singleton<DollhouseAPI>.Instance;

      roomModelController = GetComponent<RoomModelController>();

      if(exposionSystem) {
        exposionSystem.gameObject.SetActive(false);
      }
    }

    public void StartSequence() {
      StartCoroutine(_FinalRoomBossSequence());
    }

    private IEnumerator _FinalRoomBossSequence() {
      LightController[] lights = GetComponentsInChildren<LightController>(true);
      // The same door that EnableDoors targets; it is used in both branches.
      DoorController curDoor = _api.mapgen.GetDoorFor(roomModelController);
      PlayerController.PlayerController pCon = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();

      // If the player has already viewed the cutscenes, we'll skip all this
      if(_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
        EnableDoors();

        curDoor.Interact(_api.localPlayerEntity);

        // Both branches leave the table light as it is.
        foreach(LightController curLight in lights) {
          if(curLight == tableLight) {
            continue;
          }

          curLight.LightsOn(true);
        }

        if(flameSystem) {
          flameSystem.Play();
        }

        if(pCon) {
          pCon.ReleaseLookAt();
        }

        yield break;
      }

      if(pCon) {
        pCon.ForceLookAt(lookTarget);
      }

      // A 55 s lead-in, extended by paused time: with 5 s paused it ends at about 60 s.
      float waitT = Time.time;
      while(Time.time - waitT < 55f) {
        if(_api.enableGlobalPausing && _api.localPlayer.paused) {
          waitT += Time.deltaTime;
        }

        yield return new WaitForEndOfFrame();
      }

      // Then holds until the current subtitle effect is done and the game is not globally paused.
      while(!_api.subtitles.IsDonePlayingEffect || (_api.enableGlobalPausing && _api.localPlayer.paused)) {
        yield return new WaitForEndOfFrame();
      }
      
      _api.scaresManager.Dim();
      // Every light flickers here, the table light included.
      foreach(LightController lightBoss in lights) {
        lightBoss.FlickerLights(3.0f);
      }
      
      if(exposionSystem) {
        exposionSystem.Play();
      }

      if(pCon) {
        pCon.StruckByAmount(0.25f, Vector3.up, true);
      }
      
      yield return new WaitForSeconds(0.25f);
      if(flameSystem) {
        flameSystem.Play();
      }
      
      waitT = Time.time;
      while(Time.time - waitT < 2f) {
        if(_api.enableGlobalPausing && _api.localPlayer.paused) {
          waitT += Time.deltaTime;
        }

        yield return new WaitForEndOfFrame();
      }

      // The door becomes interactive before the scripted Interact call, and the camera then turns
      // toward it.
      EnableDoors();

      curDoor.Interact(_api.localPlayerEntity);
      yield return new WaitForSeconds(0.25f);

      if(pCon) {
        pCon.ForceLookAt(lookAtDoorTarget);
      }

      waitT = Time.time;
      while(Time.time - waitT < 1f) {
        if(_api.enableGlobalPausing && _api.localPlayer.paused) {
          waitT += Time.deltaTime;
        }

        yield return new WaitForEndOfFrame();
      }

      // A null or empty ID skips the line.
      if(lookAtDoorDialogueId != null && lookAtDoorDialogueId != string.Empty) {
        _api.subtitles.PlayWithAudioEffect(lookAtDoorDialogueId);
      }

      if(pCon) {
        pCon.ReleaseLookAt();
      }

      // All lights except the table light switch off after the camera is released.
      foreach(LightController curLight in lights) {
        if(curLight == tableLight) {
          continue;
        }

        curLight.LightsOff(false);
      }

      _api.scaresManager.UnDim();

      // Play phone call from rose
      waitT = Time.time;
      while(Time.time - waitT < 2f) {
        if(_api.enableGlobalPausing && _api.localPlayer.paused) {
          waitT += Time.deltaTime;
        }

        yield return new WaitForEndOfFrame();
      }

      // The radio line plays only if the level has not started by this point.
      if(!_api.levelStarted) {
        _api.subtitles.PlayWithAudioEffect(roseRadioDialogueId);
      }
    }

    public void OnLevelEntered() {
      // The player skipped this already
      if(_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
        return;
      }

      if(levelEnteredDialogueId != null && levelEnteredDialogueId != string.Empty) {
        _api.subtitles.PlayWithAudioEffect(levelEnteredDialogueId);
      }

      StartCoroutine(PlayerEnterLevel());
    }

    /// <summary>
    /// The pickup list is read again after the wait, so the pickups shown are whatever it holds at
    /// that time.
    /// </summary>
    private IEnumerator PlayerEnterLevel() {
      // Destroy the old recordings
      foreach(TapeRecordingController cur in _api.pickups.CurTapePickups) {
        cur.Hide();
      }

      yield return new WaitForSeconds(0.5f);

      // Waits for the entry line and for the player to be unpaused; this check does not consult
      // enableGlobalPausing.
      while(!_api.subtitles.IsDonePlayingEffect || _api.localPlayer.paused) {
        yield return new WaitForEndOfFrame();
      }

      // Show the objective
      _api.UI.hudDisplay.ShowTargetObjective("finalboss");

      // Show the new recordings
      foreach(TapeRecordingController cur in _api.pickups.CurTapePickups) { 
        cur.Show();
      }
    }

    /// <summary>
    /// Makes the door interactive and starts the exit light's fade with no delay.
    /// </summary>
    private void EnableDoors() {
      DoorController door = _api.mapgen.GetDoorFor(roomModelController);
      door.EnableInteractivity();

      RoomExitLight light = GetComponentInChildren<RoomExitLight>(true);
      if(light) {
        light.TurnLightOn();
      }
    }
  }
}
