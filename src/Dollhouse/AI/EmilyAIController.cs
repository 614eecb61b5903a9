/*
 * Drives a character toward a recording pickup. On enable it gathers the active pickups from the
 * DollhouseAPI and drops any whose room door is locked. It takes the first entry returned by
 * Helpers.SortByDist, stores it on the TrackedRecording component, and starts a coroutine that
 * resolves nav nodes and asks Helpers.FindPath for a route handed to SmartMotor. Update advances
 * the motor only while the local player is within 70 units, feeding its animation values into the
 * Animator. The object switches itself off when there is nothing to pursue, and OnDisable clears
 * the motor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.Mapgen;

namespace Dollhouse.AI
{
  public class EmilyAIController : MonoBehaviour
  {
  // Fun exposed variables
  #region Unity Exposed Variables

  [SerializeField]
  private SmartDebug t_debug;

  #endregion
  // Set at initiation variables
  #region Private set at init

  // Dollhouse
  private DollhouseAPI _api;

  // Motor
  private SmartMotor _motor;
  private Animator _animator;


  #endregion

    // Variables set at ticks
    #region Private set at ticks

  private bool walking = false;

    #endregion



  private void Awake ()
  {
    // Awake runs before OnEnable, so _api and _motor are set by the time OnEnable reads them.
    _api = Singleton<DollhouseAPI>.Instance;

    // Init motor
    _motor = GetComponent<SmartMotor>();

    // Init animator
    _animator = GetComponentInChildren<Animator>();
    if (_animator != null)
    {
      _animator.SetInteger("AwakeID", 0);
    }
  }

  private void OnEnable ()
  {
    walking = true;
    if(_animator != null)
    {
      _animator.SetInteger("AwakeID", 0);
    }
    var track = GetComponent<TrackedRecording>();
    var recList = new List<GameObject>();
    var activePickups = _api.pickups.CurRecordingPickups;
    if (activePickups.Count == 0)
    {
      // Deactivating from inside OnEnable triggers OnDisable, which clears the motor.
      gameObject.SetActive(false);
      return;
    }
    foreach (var pickup in activePickups)
    {
      if (pickup == null)
      {
        continue;
      }
      var obj = pickup.gameObject;
      if (obj.activeSelf)
      {
        // Pickups with no map node are logged and skipped; those outside any room are kept, and
        // those in a room are kept only if that room's door is unlocked.
        var mapNode = _api.mapgen.GetMapNode(obj.transform.position);
        if (mapNode == null)
        {
          Debug.LogError("Could not find mapnode for recording", obj.gameObject);
          continue;
        }
        MapRoom room;
        if (_api.mapgen.GetRoom(mapNode, out room))
        {
          var door = _api.mapgen.GetDoorFor(room);

          if (!door.isLocked)
          {
            recList.Add(pickup.gameObject);
          }
        }
        else
        {
          recList.Add(pickup.gameObject);
        }
      }
    }
    Debug.Log("Emily recording count " + recList.Count);
    if (recList.Count == 0)
    {
      gameObject.SetActive(false);
      return;
    }
    // recList is non-empty at this point, so index 0 exists.
    var target = Helpers.SortByDist(gameObject, recList)[0];

    track.trackedRecording = target;
    StartCoroutine(SetPursuitPath(target.transform.position));
  }

  private void OnDisable ()
  {
    walking = false;
    _motor.Clear();
  }

  private void Update ()
  {
    // walking drops to false only once the motor reports its path complete.
    if (_motor.CompletedPath && walking)
    {
      walking = false;
    }

    Transform target = _api.localPlayerEntity.transform;
    // Beyond 70 units the motor is not advanced, and both animator speeds damp toward zero with a
    // 0.15 second damping time.
    if (Vector3.Distance(target.position, transform.position) > 70)
    {
      _animator.SetFloat("speedH", 0, 0.15f, Time.deltaTime);
      _animator.SetFloat("speedV", 0, 0.15f, Time.deltaTime);
    }
    else
    {
      SmartMotor.State state = _motor.Move();
      _animator.SetFloat("speedH", state.animVal.x, 0.15f, Time.deltaTime);
      _animator.SetFloat("speedV", state.animVal.y, 0.15f, Time.deltaTime);
    }
  }

  private IEnumerator SetPursuitPath(Vector3 target)
  {
    if(t_debug.enableDebug)
    {
    Debug.Log("AI - Beginning new Pursuit Path. (To Location)", this.gameObject);
    }

    NavNode startNode = _api.mapgen.GetClosestNavNode(transform.position);
    NavNode endNode = _api.mapgen.GetClosestNavNode(target);

    if(startNode == null)
    {
      if(t_debug.enableDebug)
      {
      Debug.LogError("Unable to find path - no navNodes close by to starting position", this.gameObject);
      }
      yield break;            
    }

    if(endNode == null)
    {
      if(t_debug.enableDebug)
      {
      Debug.LogError("Unable to find path - no navNodes close by to ending position.", _api.mapgen.GetMapNodeModelController(_api.mapgen.GetMapNode(target)));
      }
      yield break;
    }

    List<NavNode> path = null;
    // FindPath runs as a nested coroutine and reports through the callback; yielding on it means
    // path is read only after the search finishes.
    yield return (StartCoroutine(
      Helpers.FindPath(_api, startNode, endNode, 
      delegate (List<NavNode> returnedPath) {
      path = returnedPath; 
      })));

    if(path == null)
    {
      if(t_debug.enableDebug)
      {
      Debug.LogError("Unable to find path - no clear path between starting position and ending position!", this.gameObject);
      }
    }

    _motor.SetPath(transform.position, path);
  }
  }

  [System.Serializable]
  public class SmartDebug
  {
    // Debug
    public bool enableDebug;
    public List<NavNode> testPath;
  }
}
