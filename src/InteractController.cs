/*
 * Tracks players, monsters, clues and pickups that enter a trigger capsule on a targeting camera,
 * and rebuilds an ordered array of colliders that can be aimed at on every physics step. Trigger
 * callbacks fill three dictionaries keyed by BoltEntity, NavMeshAgent and Rigidbody, each holding
 * an InteractDataClass record. FixedUpdate snaps this object to the camera passed to SetupCamera,
 * then GenerateInterativeArray filters the entries by view and line of sight and writes finalList.
 * The array is grouped in a fixed order: players, monsters, clues, wanted pickups, other
 * interactives, then pickups with no inventory room. Within each group, entries are sorted by
 * distance from the screen center, and the rebuild reads the owner entity set through
 * SetupBoltEntity.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using Dollhouse;
using Dollhouse.AI;
using Mapgen = Dollhouse.Mapgen;

public class InteractController : MonoBehaviour {

    /// <summary>
    /// Field of view in degrees, written into the targeting camera before every frustum test, so it
    /// sets how wide the aimed-at cone is.
    /// </summary>
    [SerializeField] float cameraAngle = 15.0f;

    /// <summary>
    /// Start ORs the Player, Monster, Interactive, Clue and Default layers into whatever the
    /// Inspector sets, so any of them can block the occlusion ray.
    /// </summary>
    [SerializeField] LayerMask raycastLayers;
    CapsuleCollider triggerCollider;

    DollhouseAPI _api;

    Camera setupCam;

    Camera targettingCam;
    BoltEntity targetEntity;
    /// <summary>
    /// Per-target record; special is set to 1 only for the Emily monster profile, which keeps that
    /// monster targetable when monsters otherwise cannot be killed.
    /// </summary>
    class InteractDataClass {
        public Collider col;
        public InteractType type;
        public Mapgen.PickupType pickup;
        public int special;

        public InteractDataClass() {
            col = null;
            type = InteractType.DEFAULT;
        }
    }
    /// <summary>
    /// Dictionaries hold targets currently inside the trigger; the lists below are scratch buckets
    /// cleared on each rebuild.
    /// </summary>
    Dictionary<Rigidbody, InteractDataClass> intList;
    Dictionary<NavMeshAgent, InteractDataClass> monsterList;
    Dictionary<BoltEntity, InteractDataClass> playerList;
    List<BoltEntity> players = new List<BoltEntity>();
    List<NavMeshAgent> monsters = new List<NavMeshAgent>();
    List<Rigidbody> clues = new List<Rigidbody>();
    List<Rigidbody> interactible = new List<Rigidbody>();
    List<Rigidbody> rest = new List<Rigidbody>();
    List<Rigidbody> reject = new List<Rigidbody>();
    /// <summary>
    /// Viewport coordinates of the screen center, the reference point for sorting.
    /// </summary>
    Vector2 centerScreen = new Vector2(0.5f, 0.5f);

    int playerLayer;
    int monsterLayer;
    int interactiveLayer;
    int clueLayer;
    /// <summary>
    /// Last built array, serialized so it can be inspected; returned as-is by
    /// GetInteractableObjectArray and read by hasScannable.
    /// </summary>
    [SerializeField]
    Collider[] finalList;

    public bool detectiveScannable = false;

	// Use this for initialization
	void Start () {
        if (_api == null) {
            _api = DollhouseAPI.Instance;
        }

        triggerCollider = GetComponent<CapsuleCollider>();

        if (intList == null) {
            intList = new Dictionary<Rigidbody, InteractDataClass>();
        }
        // Only the rigidbody dictionary is emptied here; existing player and monster dictionaries
        // are kept.
        intList.Clear();

        if (playerList == null) {
            playerList = new Dictionary<BoltEntity, InteractDataClass>();
        }

        if (monsterList == null) {
            monsterList = new Dictionary<NavMeshAgent, InteractDataClass>();
        }

        targettingCam = GetComponentInChildren<Camera>();

        playerLayer = LayerMask.NameToLayer("Player");
        monsterLayer = LayerMask.NameToLayer("Monster");
        interactiveLayer = LayerMask.NameToLayer("Interactive");
        clueLayer = LayerMask.NameToLayer("Clue");
        // Shifting 1 by a layer index sets that layer's bit in the mask.
        raycastLayers = raycastLayers | (1 << playerLayer);
        raycastLayers = raycastLayers | (1 << monsterLayer);
        raycastLayers = raycastLayers | (1 << interactiveLayer);
        raycastLayers = raycastLayers | (1 << clueLayer);
        raycastLayers = raycastLayers | (1 << LayerMask.NameToLayer("Default"));

        detectiveScannable = false;
	}

    public void SetupCamera(Camera cam) {
        this.setupCam = cam;
    }

    public void SetupBoltEntity(BoltEntity bolt) {
        targetEntity = bolt;
    }
	
	void FixedUpdate () {
        // Let the camera GameObject control the position of this attached GameObject
        if (setupCam != null && targettingCam != null) {
            transform.position = setupCam.transform.position;
            transform.rotation = setupCam.transform.rotation;
        }

        GenerateInterativeArray();
	}

    void OnTriggerEnter(Collider other) {
        // Default-layer colliders are never tracked, although they still block the occlusion ray.
        if (other.gameObject.layer == LayerMask.NameToLayer("Default")) {
            return;
        }

        NavMeshAgent agent = other.GetComponent<NavMeshAgent>();
        CharacterController controller = other.GetComponent<CharacterController>();
        // The entity is looked up through the attached rigidbody first, and through a
        // CharacterController on the same object only when there is no rigidbody.
        BoltEntity otherEntity = (other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<BoltEntity>() : (controller != null ? controller.GetComponent<BoltEntity>() : null));
        if (other.attachedRigidbody == null && otherEntity == null && agent == null) {
            return;
        }

        // The owner's own entity is never added as its own target.
        if (otherEntity != null && otherEntity == targetEntity) {
            return;
        }

        InteractDataClass iData = new InteractDataClass();

        Rigidbody r = other.attachedRigidbody;

        // Player targets are stored only in multiplayer; in single player a player-layer collider
        // passes the remaining layer checks without being stored.
        if (other.gameObject.layer == playerLayer && !_api.gameManager.IsSinglePlayer) {
            iData.type = InteractType.PLAYER;

            if (otherEntity != null && !playerList.ContainsKey(otherEntity) && otherEntity.isAttached) {
                if (otherEntity.StateIs<IPlayerState>() || otherEntity.StateIs<IAIState>()) {
                    // The stored collider comes from the entity's own object, not necessarily the
                    // one that touched the trigger.
                    iData.col = otherEntity.GetComponent<Collider>();

                    if (otherEntity.StateIs<IPlayerState>()) {
                        IPlayerState ePlayer = otherEntity.GetState<IPlayerState>();
                        // A player whose kill target is the owner is not added, and neither is an
                        // AI whose owner is the owner.
                        if (ePlayer.killTarget != targetEntity) {
                            playerList.Add(otherEntity, iData);
                        }
                    } else if (otherEntity.StateIs<IAIState>()) {
                        IAIState eMimic = otherEntity.GetState<IAIState>();
                        if (eMimic.owner != targetEntity) {
                            playerList.Add(otherEntity, iData);
                        }
                    }
                }
            }
        } else if (other.gameObject.layer == monsterLayer && agent) {
            Dollhouse.AI.MonsterAIController monster = other.GetComponentInParent<Dollhouse.AI.MonsterAIController>();
            // Decoy and Mannequin monsters are never tracked, and an agent already present is not
            // added twice.
            if (monster && monster.profile != AIProfile.Decoy && monster.profile != AIProfile.Mannequin && !monsterList.ContainsKey(agent)) {
                iData.type = InteractType.MONSTER;
                iData.col = other;

                if (monster.profile == AIProfile.Emily) {
                    iData.special = 1;
                }

                monsterList.Add(agent, iData);
            }

            return;
        } else if (other.gameObject.layer == interactiveLayer) {
            if (otherEntity != null) {
                // The pickup type comes from the first matching component in this chain; if none
                // matches, pickup keeps its default value while type is still INTERACT.
                if (otherEntity.isAttached && otherEntity.StateIs<IPickupState>()) {
                    if (otherEntity.GetComponent<Dollhouse.Chalk>() != null) {
                        iData.pickup = Dollhouse.Mapgen.PickupType.Chalk;
                    } else if (otherEntity.GetComponent<Dollhouse.Key>() != null) {
                        iData.pickup = Dollhouse.Mapgen.PickupType.Key;
                    } else if (otherEntity.GetComponent<Dollhouse.EssenceController>() != null) {
                        iData.pickup = Dollhouse.Mapgen.PickupType.Bottle;
                    } else if (otherEntity.GetComponent<Dollhouse.LensPickupController>() != null) {
                        iData.pickup = Dollhouse.Mapgen.PickupType.Charge;
                    } else if (otherEntity.GetComponent<Dollhouse.RepairKitPickupController>() != null) {
                        iData.pickup = Dollhouse.Mapgen.PickupType.RepairKit;
                    } else if (otherEntity.GetComponent<RecordingController>() != null) {
                        iData.pickup = Dollhouse.Mapgen.PickupType.Recording;
                    }

                    iData.type = InteractType.INTERACT;
                } else {
                    // Interactive entities that are not attached pickups are stored as DEFAULT and
                    // end up in the rest bucket.
                    iData.type = InteractType.DEFAULT;
                }
            }

            // Interactive and clue objects are keyed by rigidbody, so a collider without one is
            // ignored.
            if (r != null && !intList.ContainsKey(r)) {
                iData.col = other.gameObject.GetComponent<Collider>();

                intList.Add(r, iData);
            }
        } else if (other.gameObject.layer == clueLayer) {
            iData.type = InteractType.CLUE;

            if (r != null && !intList.ContainsKey(r)) {
                iData.col = other.gameObject.GetComponent<Collider>();

                intList.Add(r, iData);
            }
        }
        
    }

    /// <summary>
    /// Removal uses the same kind of key as OnTriggerEnter; player entities are looked up on the
    /// leaving collider itself.
    /// </summary>
    void OnTriggerExit(Collider other) {
        if (other.gameObject.layer == playerLayer) {
            BoltEntity entity = other.GetComponent<BoltEntity>();
            if (entity != null && playerList.ContainsKey(entity)) {
                playerList.Remove(entity);
            }
        } else if (other.gameObject.layer == monsterLayer) {
            NavMeshAgent agent = other.GetComponent<NavMeshAgent>();
            if (agent != null && monsterList.ContainsKey(agent)) {
                monsterList.Remove(agent);
            }
        } else {
            Rigidbody r = other.attachedRigidbody;

            if (r != null && intList.ContainsKey(r)) {
                intList.Remove(r);
            }
        }
    }

    public Collider[] GetInteractableObjectArray() {
        return finalList;
    }

    /// <summary>
    /// True when anything is currently targetable, or when detectiveScannable has been set from
    /// outside.
    /// </summary>
    public bool hasScannable() {
        return finalList.Length > 0 || detectiveScannable;
    }

    /// <summary>
    /// counter tracks exactly how many entries land in the buckets, so the output array can be
    /// sized before it is filled.
    /// </summary>
    void GenerateInterativeArray() {
        if (intList == null) {
            return;
        }

        Vector3 pos = transform.position;

        players.Clear();
        monsters.Clear();
        clues.Clear();
        interactible.Clear();
        rest.Clear();
        reject.Clear();

        int counter = 0;

        // The field of view is reset first because the frustum planes are computed from the
        // camera's current settings.
        targettingCam.fieldOfView = cameraAngle;
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(targettingCam);
        // Keys are copied with ToList so entries can be removed from the dictionary inside the
        // loop.
        foreach (BoltEntity e in playerList.Keys.ToList()) {
            if (e == null || (e.StateIs<IAIState>() && e.GetState<IAIState>().owner == targetEntity)) {
                continue;
            }

            // While the multiplayer grace period is active, no player is added, and stale player
            // entries are not pruned.
            if (!_api.multiplayer.isInGracePeriod && playerList.ContainsKey(e)) {
                if (playerList[e] == null || playerList[e].col == null || !playerList[e].col.gameObject.activeInHierarchy) {
                    playerList.Remove(e);
                    continue;
                }

                // A player counts only when it is both inside the viewport and visible from the
                // targeting camera.
                if (Helpers.IsInViewportOf(playerList[e].col, targettingCam) && Helpers.IsVisibleFrom(playerList[e].col, targettingCam)) {
                    players.Add(e);
                    counter++;
                }
            }
        }

        Dollhouse.AbilityPacify pacify = (Dollhouse.AbilityPacify)_api.abilities.GetAbility(Dollhouse.BasicAbilityType.Pacify);
        // Pacify and the cannotKill flag drop player targets only after they were counted, so
        // counter is reduced by the dropped targets.
        if (pacify && pacify.CannotAttack(targetEntity)) {
            counter -= players.Count;
            players.Clear();
        }


        // An owner whose state has cannotKill set gets no player targets, in the same way as
        // Pacify.
        if (targetEntity.StateIs<IPlayerState>() && targetEntity.GetState<IPlayerState>().cannotKill) {
            counter -= players.Count;
            players.Clear();
        }

        foreach (UnityEngine.AI.NavMeshAgent monster in monsterList.Keys.ToList()) {
            if (monster == null || monsterList[monster] == null || monsterList[monster].col == null || !monsterList[monster].col.gameObject.activeInHierarchy) {
                monsterList.Remove(monster);
                continue;
            }
            // When the swarm manager forbids killing monsters, only monsters with a nonzero
            // special flag stay targetable.
            if(!_api.swarmManager.CanPlayerKillMonster && monsterList[monster].special == 0) {
                continue;
            }

            if (Helpers.IsInViewportOf(monsterList[monster].col, targettingCam) && Helpers.IsVisibleFrom(monsterList[monster].col, targettingCam)) {
                monsters.Add(monster);
                counter++;
            }
        }

        // Entries whose record or collider is gone, or whose object is inactive, are pruned here.
        List<Rigidbody> keys = intList.Keys.ToList();
        foreach (Rigidbody r in keys) {
            if (intList.ContainsKey(r)) {
                if (intList[r] == null || intList[r].col == null || !intList[r].col.gameObject.activeInHierarchy) {
                    intList.Remove(r);
                } else if (GeometryUtility.TestPlanesAABB(planes, intList[r].col.bounds)) {
                    Vector3 targetDir = intList[r].col.bounds.center - targettingCam.transform.position;
                    RaycastHit hit = new RaycastHit();
                    if (Physics.Raycast(targettingCam.transform.position, targetDir, out hit, (targetDir).magnitude, raycastLayers)) {
                        if (hit.rigidbody == r) {

                            // Clues get their own bucket. Pickups go to interactible when the
                            // inventory has room and to reject when it is full: a chalk at 2 of 3
                            // is wanted, at 3 of 3 rejected. Recordings are always wanted. Every
                            // other type goes to rest.
                            switch (intList[r].type) {
                                case InteractType.CLUE: {
                                    clues.Add(r);
                                    break;
                                }
                                case InteractType.INTERACT: {
                                    IPlayerState player = _api.localPlayerEntity.GetState<IPlayerState>();
                                    if ((intList[r].pickup == Mapgen.PickupType.Chalk && player.invChalks.CurrAmount < player.invChalks.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.Key && player.invKeys.CurrAmount < player.invKeys.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.Bottle && player.invBottles.CurrAmount < player.invBottles.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.Charge && player.invLens.CurrAmount < player.invLens.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.RepairKit && player.invLens.numHealthpacks < player.invLens.maxHealthpacks) ||
                                        (intList[r].pickup == Mapgen.PickupType.Recording)) {
                                        interactible.Add(r);
                                    } else if ((intList[r].pickup == Mapgen.PickupType.Chalk && player.invChalks.CurrAmount >= player.invChalks.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.Key && player.invKeys.CurrAmount >= player.invKeys.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.Bottle && player.invBottles.CurrAmount >= player.invBottles.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.Charge && player.invLens.CurrAmount >= player.invLens.MaxAmount) ||
                                        (intList[r].pickup == Mapgen.PickupType.RepairKit && player.invLens.numHealthpacks >= player.invLens.maxHealthpacks)) {
                                        reject.Add(r);
                                    }
                                    break;
                                }
                                default: {
                                    rest.Add(r);
                                    break;
                                }
                            }

                            // Raised once for every entry that passes the ray test, whichever
                            // bucket it went to.
                            counter++;
                        }
                    }
                }
            }
        }
        
        // The array is sized by the count, then counter is reused as the write index.
        Collider[] interactColliders = new Collider[counter];
        counter = 0;

        // Ascending comparison, so the target nearest the screen center comes first within its
        // group.
        Comparison<BoltEntity> playerComparer = ((p1, p2) => (DistanceFromCenter(pos, p1).CompareTo(DistanceFromCenter(pos, p2))));
        players.Sort(playerComparer);
        foreach (BoltEntity entity in players) {
            interactColliders[counter++] = playerList[entity].col;
        }

        Comparison<NavMeshAgent> monsterComparer = ((p1, p2) => (DistanceFromCenter(pos, p1).CompareTo(DistanceFromCenter(pos, p2))));
        monsters.Sort(monsterComparer);
        foreach (NavMeshAgent mon in monsters) {
            interactColliders[counter++] = monsterList[mon].col;
        }

        Comparison<Rigidbody> intComparer = ((p1, p2) => (DistanceFromCenter(pos, p1).CompareTo(DistanceFromCenter(pos, p2))));
        clues.Sort(intComparer);
        foreach (Rigidbody r in clues) {
            interactColliders[counter++] = intList[r].col;
        }

        interactible.Sort(intComparer);
        foreach (Rigidbody r in interactible) {
            interactColliders[counter++] = intList[r].col;
        }

        rest.Sort(intComparer);
        foreach (Rigidbody r in rest) {
            interactColliders[counter++] = intList[r].col;
        }

        reject.Sort(intComparer);
        foreach (Rigidbody r in reject) {
            interactColliders[counter++] = intList[r].col;
        }

        // The array is replaced as a whole, so callers holding the old array keep the previous
        // snapshot.
        finalList = interactColliders;
    }

    /// <summary>
    /// Samples three heights on the collider's vertical axis, starting 75% of the half-height above
    /// the center. With i/3 giving 0, 1/3 and 2/3, the lowest point is never reached: an extents.y
    /// of 2 gives samples at +1.5, +0.5 and -0.5. The check passes when the first hit of a linecast
    /// from this object belongs to the collider's rigidbody.
    /// </summary>
    bool IsVisible(Collider col, Camera camera) {
        int numChecks = 3;
        float camHeight = col.bounds.extents.y * 0.75f;
        Vector3 topSpawn = col.bounds.center + (Vector3.up * camHeight);
        Vector3 bottomSpawn = col.bounds.center - (Vector3.up * camHeight);
        for (int i = 0; i < numChecks; ++i) {
            Vector3 viewportPoint2 = Vector3.Lerp(topSpawn, bottomSpawn, (float) i / (float) numChecks);
            Vector3 viewTarget = (viewportPoint2 - camera.transform.position);
            Ray ray2 = new Ray(camera.transform.position, viewTarget);
            RaycastHit hit2 = new RaycastHit();
            if(Physics.Linecast(transform.position, viewportPoint2, out hit2) && hit2.rigidbody == col.attachedRigidbody) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each overload takes the point of the collider's bounds nearest pos and measures it in the
    /// viewport; a missing record or collider returns infinity, which sorts last.
    /// </summary>
    float DistanceFromCenter(Vector3 pos, Rigidbody key) {
        if (intList[key] == null || intList[key].col == null) {
            return float.PositiveInfinity;
        }

        return DistanceFromCenter(intList[key].col.bounds.ClosestPoint(pos));
    }

    float DistanceFromCenter(Vector3 pos, NavMeshAgent key) {
        if (monsterList[key] == null || monsterList[key].col == null) {
            return float.PositiveInfinity;
        }

        return DistanceFromCenter(monsterList[key].col.bounds.ClosestPoint(pos));
    }

    float DistanceFromCenter(Vector3 pos, BoltEntity key) {
        if (playerList[key] == null || playerList[key].col == null) {
            return float.PositiveInfinity;
        }

        return DistanceFromCenter(playerList[key].col.bounds.ClosestPoint(pos));
    }

    float DistanceFromCenter(Vector3 pos) {
        // Projection uses the local player's camera, not the targeting camera, and the depth
        // component is dropped.
        Vector3 camPos = _api.localPlayer.playerCam.WorldToViewportPoint(pos);
        Vector2 vec2 = new Vector2(camPos.x, camPos.y);
        // Distance in viewport units, where 0 is the exact center and 0.5 is the middle of a
        // screen edge.
        return Vector2.Distance(vec2, centerScreen);
    }

    /// <summary>
    /// Frustum-only test with no occlusion check; it also resets the field of view, like the
    /// rebuild does.
    /// </summary>
    public bool IsInTargettingCam(Collider target) {
        if (targettingCam == null) {
            return false;
        }

        targettingCam.fieldOfView = cameraAngle;
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(targettingCam);
        return GeometryUtility.TestPlanesAABB(planes, target.bounds);
    }

}
