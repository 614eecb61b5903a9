/*
 * A networked pickup component that keeps a recording's experience worth in replicated Bolt state,
 * lets a player collect it, and drives its glow and visibility. When the entity attaches, it
 * registers with the pickups registry, parents itself under the map root and picks a starting
 * worth. In single player with decoys enabled, the owner's Update rerolls that worth, possibly to
 * zero (a trap), each time a random wait runs out. Interact either sets off a trap or records the
 * pickup in the player's inventory state and destroys the entity. Focus and Unfocus share one
 * emission coroutine slot.
 */
using UnityEngine;
using Bolt;
using System.Collections;
using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using System.Collections.Generic;

public class RecordingController : EntityBehaviour<IPickupState>
{
    /// <summary>
    /// Non-trap rolls use the int Random.Range, which excludes its maximum, so with the default 13
    /// they give 1 to 12. Only the non-decoy path and PauseExpRenew grant the full 13.
    /// </summary>
    [SerializeField]
    [Range(1, 13)]
    private int maxExpWorth = 13;

    /// <summary>
    /// Together with maxWaitDuration this bounds each reroll wait; the defaults give a wait between
    /// 30 and 90 seconds.
    /// </summary>
    [SerializeField]
    [Range(0, 60f)]
    private float minWaitDuration = 30f;

    [SerializeField]
    [Range(60, 120)]
    private float maxWaitDuration = 90f;

    [SerializeField]
    [Range(0, 1)]
    private float minGlowVal;

    [SerializeField]
    [Range(0, 1)]
    private float maxGlowVal = 0.5f;
    
    // Normal accessors:
    public int worth
    {
        // Returns 0 before the entity is attached, so state is never read too early.
        get
        {
            if (!entity.isAttached)
            {
                return 0;
            }
            else
            {
                return state.exp;
            }
        }
    }
    /// <summary>
    /// A worth of zero marks a trap. An unattached recording reports worth 0 but is not a trap.
    /// </summary>
    public bool isTrap
    {
        get
        {
            if (!entity.isAttached)
            {
                return false;
            }
            else
            {
                return (state.exp == 0);
            }
        }
    }
    
    // Refs:
    protected DollhouseAPI _api;

    private float spawnTime;
    private bool pickedUp;
    
    // Count down methods:
    private float lastChangeTime = -1f;
    private float changeWaitDuration = -1f;
    /// <summary>
    /// Seconds left before the next reroll. For example, lastChangeTime 100, wait 45 and Time.time
    /// 120 give 25.
    /// </summary>
    public float countDown
    {
        get
        {
            return (lastChangeTime + changeWaitDuration) - Time.time;
        }
    }
    public float changeDuration { get { return changeWaitDuration; } }
    
    // Glow toggle methods:
    IEnumerator _lerpIenu;
    bool isPulsing;
    List<Renderer> childRenderers = new List<Renderer>();
    float curEmission;
    public Renderer recRenderer
    {
        get
        {
            // Returns the first cached Interactive renderer, or null when none was found in Awake.
            if (childRenderers.Count == 0) return null;
            return childRenderers[0];
        }
    }
    
    void Awake()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        changeWaitDuration = Random.Range(minWaitDuration, maxWaitDuration);
        curEmission = minGlowVal;
        childRenderers.Clear();
        // Only renderers on the Interactive layer are cached and glow. Each one starts at
        // minGlowVal emission, converted with LinearToGammaSpace as in LerpMeshEmission.
        Renderer[] possibleChildren = GetComponentsInChildren<Renderer>();
        foreach(Renderer child in possibleChildren)
        {
            if (child.gameObject.layer == LayerMask.NameToLayer("Interactive"))
            {
                childRenderers.Add(child);
                child.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }
        }
    }

    void Update()
    {
        if (!entity.isOwner)
        {
            return;
        }

        // While the local player is paused under global pausing, pushing lastChangeTime forward by
        // each frame's delta freezes the countdown. The > 0 check skips this before the first
        // reroll, because lastChangeTime starts at -1.
        if (_api.localPlayer.paused && _api.enableGlobalPausing && lastChangeTime > 0)
        {
            lastChangeTime += Time.deltaTime;
        }

        // Because lastChangeTime starts at -1, the first reroll fires as soon as Time.time exceeds
        // changeWaitDuration - 1. For a recording that spawns after that point, this happens on
        // its first owner Update.
        if (_api.features.useRecordingDecoys && _api.gameManager.IsSinglePlayer && ((Time.time - lastChangeTime) > changeWaitDuration))
        {
            // A draw at or below the map's trap chance makes this a trap. With a chance of 0.2,
            // about one reroll in five zeroes the worth.
            bool isTrap = (Random.Range(0f, 1f) <= _api.mapgen.Settings.recordingsControl.recordingTrapChance);
            if (isTrap)
            {
                state.exp = 0;
            }
            else
            {
                state.exp = Random.Range(1, maxExpWorth);
            }
            changeWaitDuration = Random.Range(minWaitDuration, maxWaitDuration);
            lastChangeTime = Time.time;
        }
    }

    /// <summary>
    /// Restores the recording's full worth and holds it for the given duration
    /// </summary>
    public void PauseExpRenew(float duration = 300)
    {
        // Resetting the timer with the given duration holds full worth until the duration ends
        // (300 s by default), plus any paused time added in Update.
        state.exp = maxExpWorth;
        changeWaitDuration = duration;
        lastChangeTime = Time.time;

        GameObject prefab = _api.pickups.healEffectPrefab;
        GameObject healEffect = Instantiate(prefab, transform.position, transform.rotation);
        Destroy(healEffect, 5f);
    }

    public override void Attached()
    {
        // Registration is undone in Detached.
        _api.pickups.RegisterRec(this);

        state.SetTransforms(state.transform, transform);
        transform.SetParent(_api.mapgen.mapRootTransform);
        
        // Only the owner simulates physics. Other peers keep the body kinematic and follow the
        // replicated transform.
        if (!entity.isOwner)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            rb.isKinematic = true;
        }

        // Uses the same worth rule as the Update reroll. Without decoys, or in multiplayer, the
        // recording always starts at full worth.
        bool isTrap = (Random.Range(0f, 1f) <= _api.mapgen.Settings.recordingsControl.recordingTrapChance);
        if (_api.features.useRecordingDecoys && _api.gameManager.IsSinglePlayer)
        {
            if (isTrap)
            {
                state.exp = 0;
            }
            else
            {
                state.exp = Random.Range(1, maxExpWorth);
            }
        }
        else
        {
            state.exp = maxExpWorth;
        }

        // In multiplayer, a HUD indicator marks the new recording for 3 seconds.
        if (!_api.gameManager.IsSinglePlayer)
        {
            StartCoroutine(RecIndicationFlash());
        }
        
        spawnTime = BoltNetwork.Time;
    }

    IEnumerator RecIndicationFlash()
    {
        _api.UI.hudDisplay.InterestIndicatorAdd(transform, InterestIndicatorType.Recording);
        yield return new WaitForSeconds(3);
        _api.UI.hudDisplay.InterestIndicatorRemove(transform);
    }

    public override void Detached()
    {
        _api.pickups.UnregisterRec(this);
    }

    public void ShowRecording()
    {
        // The root's layer is set explicitly, because SetLayerRecursive changes only objects that
        // carry a Collider.
        int interactiveLayer = LayerMask.NameToLayer("Interactive");
        
        SetLayerRecursive(transform, interactiveLayer);
        gameObject.layer = interactiveLayer;

        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().useGravity = true;
        foreach (Renderer childRenderer in childRenderers)
        {
            childRenderer.enabled = true;
        }
        // Passing true finds the outline even while it is inactive, so it can be turned back on.
        OutlineController childOC = GetComponentInChildren<OutlineController>(true);
        if (childOC)
        {
            childOC.gameObject.SetActive(true);
        }
    }

    public void HideRecording()
    {
        int navigationLayer = LayerMask.NameToLayer("Navigation");
        
        SetLayerRecursive(transform, navigationLayer);
        gameObject.layer = navigationLayer;

        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Rigidbody>().useGravity = false;
        foreach (Renderer childRenderer in childRenderers)
        {
            childRenderer.enabled = false;
        }
        // Without the include-inactive flag, an outline that is already inactive is not found, so
        // hiding twice leaves it untouched.
        OutlineController childOC = GetComponentInChildren<OutlineController>();
        if (childOC)
        {
            childOC.gameObject.SetActive(false);
        }
    }

    private void SetLayerRecursive(Transform target, int layer)
    {
        // Objects without a Collider keep their layer, but the recursion still visits their
        // children.
        if (target.GetComponent<Collider>() != null)
        {
            target.gameObject.layer = layer;
        }

        foreach(Transform child in target)
        {
            SetLayerRecursive(child, layer);
        }
    }

    public void Interact(BoltEntity playerEntity)
    {
        // Sound, hint and stats apply only to the controlling player, and only before the first
        // pickup.
        if (playerEntity.hasControl && !pickedUp)
        {
            _api.interactionController.PlayPickupSound(PickupType.Recording);
            _api.UI.hudDisplay.HideMessageHintLine();
            _api.statsManager.AddToStat(StatisticType.recsCollected, 1);
            _api.statsManager.AddToExp(state.exp);
        }

        IPlayerState playerState = playerEntity.GetState<IPlayerState>();

        // The trap branch runs even when pickedUp is set. The strike hits the local player's
        // controller, not necessarily playerEntity's.
        if (isTrap)
        {
            GameObject prefab = _api.pickups.explosionPrefab;
            GameObject boom = Instantiate(prefab, transform.position, transform.rotation);
            PlayerController pc = _api.localPlayerEntity.GetComponent<PlayerController>();
            pc.StruckByAmount(0.25f, Vector2.up, true);
            Destroy(boom, 5f);
            if (playerEntity.isOwner)
            {
                BoltNetwork.Destroy(gameObject);
                // A trap costs one held recording, clamped to 0..13, so an empty inventory stays
                // at 0 instead of going to -1.
                playerState.invRecs.curCollectedCount--;
                playerState.invRecs.curCollectedCount = Mathf.Clamp(playerState.invRecs.curCollectedCount, 0, 13);
            }
            return;
        }
        
        if (pickedUp)
        {
            return;
        }
        pickedUp = true;

        _api.UI.hudDisplay.InterestIndicatorRemove(transform);

        // Only the player entity's owner changes inventory state and destroys the recording.
        if (!playerEntity.isOwner)
        {
            return;
        }

        if (!_api.features.useProcessingStations)
        {
            // Without processing stations, every client is told to play back this recording
            // immediately.
            var recordingPlayback = RecordingPlayback.Create(GlobalTargets.AllClients);
            recordingPlayback.isPleaseStandby = false;
            recordingPlayback.recID = state.id;
            recordingPlayback.timeAdded = 0f;
            recordingPlayback.Send();
        }

        // count is the value before the increment. It gates the scare and indexes Collected. With
        // 6 held and 45 s since the last scare, there is a 40% chance of a scare, then the id is
        // stored at Collected[6] and the count becomes 7.
        var count = playerState.invRecs.curCollectedCount;
        if (count > 5 && count % 2 == 0 && (Time.time - _api.scaresManager.lastScareTime) > 40f && Random.Range(0f, 1f) < 0.4f)
        {
            _api.scaresManager.Scare(true);
        }

        playerState.invRecs.curCollectedCount += 1;
        playerState.invRecs.Collected[count] = state.id;

        // Tutorial hints: in the tutorial, the first recording plays findMemory. Outside it, and
        // short of the total, level 2 or higher plays newStations.
        if (playerState.invRecs.curCollectedCount == _api.mapgen.Settings.recordingsControl.total)
        {
            if (_api.mapgen.isTutorial)
            {
            }
        }
        else if (_api.mapgen.isTutorial)
        {
            if (playerState.invRecs.curCollectedCount == 1)
            {
                _api.tutorialManager.PlayTutorialSequence("findMemory");
            }
            else
            {
            }
        }
        else if (_api.progressData.curLevel >= 2)
        {
            _api.tutorialManager.PlayTutorialSequence("newStations");
        }

        // persisted stats
        if (_api.gameManager.IsSinglePlayer)
        {
            // Single player records that a recording pickup has been collected in the save data.
            _api.saveWrapper.pickupsCollected[(int) PickupType.Recording] = true;
        }

        BoltNetwork.Destroy(gameObject);
    }

    public void Focus()
    {
        _api.UI.hudDisplay.ShowMessageHint("memory");
        // Any running fade is stopped first, so two coroutines never write curEmission at once.
        if (_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }
        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }

    public void Unfocus()
    {
        _api.UI.hudDisplay.HideMessageHintLine();
        if (_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }
        _lerpIenu = LerpMeshEmission(minGlowVal);
        StartCoroutine(_lerpIenu);
    }

    IEnumerator LerpMeshEmission(float lerpTarget)
    {
        // Each frame closes 5 × deltaTime of the remaining gap. Going from 0 toward 0.5 at 60 fps,
        // the first frame reaches about 0.042. The loop exits within 0.01 of the target, then
        // snaps to it.
        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
        {
            curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);
            foreach (Renderer childRenderer in childRenderers)
            {
                childRenderer.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }
            yield return new WaitForEndOfFrame();
        }

        curEmission = lerpTarget;
        foreach (Renderer childRenderer in childRenderers)
        {
            childRenderer.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
        }
        // Clearing the slot tells Focus and Unfocus that no fade is running.
        _lerpIenu = null;
    }

    public void SetMetaData(int id)
    {
        // This id is what Interact stores in the inventory and sends in the playback event.
        state.id = id;
    }
}
