/*
 * A serializable set of assets and tuning values for one map theme: doorway, archway,
 * wall-attachment, fake-wall and mannequin prefabs, fog and audio settings, plus the hall and room
 * piece tables. Nearly every member is a plain field edited in the inspector. Four computed
 * properties derive values from those fields. hallDoorPrefab maps the theme enum to a networked
 * doorway prefab id, requireDoorMeshReplacement and useCustomSkybox report whether an optional
 * asset was assigned, and nextAmbientMusicWaitDuration draws a new randomized wait each time it is
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bolt;
using Dollhouse.AI;

namespace Dollhouse.Mapgen
{
    [System.Serializable]
    public class MapResources
    {
        public string name;
        public MapThemeType type;

        #region Theme Specific Variables
        [Header("Theme specific Settings")]
        public bool hasFakeDoors = true;
        /// <summary>
        /// Default scare list for a newly created instance; when the asset is loaded, Unity
        /// replaces it with the serialized list.
        /// </summary>
        public List<StageScareType> eventAmbientScares = new List<StageScareType> {
            StageScareType.ShakeMap,
            StageScareType.SlamDoors,
            StageScareType.RisingWater,
            StageScareType.FogObscure,
            StageScareType.DistortingAir
        };
        /// <summary>
        /// Range attributes only bound the inspector slider; nothing in code clamps these values.
        /// </summary>
        [Range(0f, 40f)]
        public float ceilingHeightMin = 20f;
        [Range(30f, 40f)]
        public float ceilingHeightMax = 27.6f;
        public Material customSkybox;

        [Space(5f)]
        public HallResources hallPieces;
        [Space(5f)]
        public RoomResources roomPieces;

        [Header("Fire Section")]
        [SerializeField]
        public GameObject groundFlamePrefab;
        [SerializeField]
        public GameObject floorPrefab;

        [Header("Fog Settings")]
        [Range(0f, 1f)]
        public float windSpeed = 0.001f;
        [Range(0f, 1f)]
        public float windTurbulence = 0.1f;
        [Range(51.2f, 500f)]
        public float fogVoidRaidus = 100f;
        [Range(0f, 1f)]
        public float fogVoidFallOff = 1f;
        [Range(1f, 10f)]
        public float fogNoiseScale = 4f;
        [Range(30f, 200f)]
        public float fogHeight = 40f;
        [Range(-2f, 32f)]
        public float fogBaseHeight = -2f;
        public Color fogColor = new Color(0.125f, 0.125f, 0.125f);
        [Range(0f, 1.05f)]
        public float fogAlpha = 0.6f;

        [Header("Audio Settings")]
        public List<AudioClip> ambientTracks;
        [Range(-40f, 5f)]
        public float baseAmbientTrackVolume = -20f;
        public bool useAmbientWaitTimeOverride;
        /// <summary>
        /// Private but serialized, so it can be edited in the inspector and is read only through
        /// nextAmbientMusicWaitDuration.
        /// </summary>
        [Range(0f, 240f)]
        [SerializeField]
        float ambientMusicWaitTimeAverage = 40f;
        /// <summary>
        /// Half-width of the random spread around the average wait, not a multiplier.
        /// </summary>
        [SerializeField]
        [Range(0f, 30f)]
        float ambientMusicWaitFudgeFactor = 15f;
        public AudioClip chaseTrackSoft;
        public AudioClip chaseTrackHard;
        public AudioClip roomBaseAmbience;
        [Range(-40f, 5f)]
        public float roomBaseVolume = -30f;
        public AudioClip hallwayBaseAmbience;
        [Range(-40f, 5f)]
        public float hallwayBaseVolume = -30f;
        public List<AudioClip> howlingDoors;
        public List<AudioClip> cracklings;
        public List<AudioClip> movingClips;
        public List<AudioClip> radioClips;
        public AudioClip puzzleDoorUnlockClip;
        public AudioClip treasureDoorUnlockClip;

        
        [Space(10f)]
        public string radioClipCuttRoomExitIntoLevel;
        public string radioClipLevelExitIntoDresRoom;
        public string radioClipDresRoomExitIntoLevel;
        public string radioClipLevelExitIntoCuttRoom;

        #endregion

        #region Archway Resources
        [Header("Archway")]
        public GameObject hallwayArchwayPrefab;
        [Range(2, 10)]
        public int archwaySpacing = 4;
        [Range(0f, 1f)]
        public float archwayObstaclePercentage = 0.3f;
        #endregion

        #region Doorway Resources
        [Header("Doorway pieces")]
        public GameObject standardDoorMesh;
        public DoorSoundClips standardDoorClips;
        public GameObject starterDoorMesh;
        public DoorSoundClips startDoorClips;
        public GameObject exitDoorMesh;
        public DoorSoundClips exitDoorClips;
        public GameObject puzzleDoorMesh;
        public GameObject treasureDoorMesh;
        public DoorSoundClips puzzleDoorClips;
        public GameObject lockSystem;
        public GameObject starterDoorWall;
        public GameObject doorwayMeshPrefab;
        public GameObject exitLockSetPrefab;

        /// <summary>
        /// Each listed theme has its own doorway prefab id. Any other value, None included, falls
        /// through to the hospital prefab.
        /// </summary>
        public Bolt.PrefabId hallDoorPrefab {
            get {
                switch(this.type) {
                    case MapThemeType.Hallway   : return BoltPrefabs.Limbo_DoorwayPrefab;
                    case MapThemeType.Hedge     : return BoltPrefabs.Hedge_DoorwayPrefab;
                    case MapThemeType.Hell      : return BoltPrefabs.Cage_DoorwayPrefab;
                    case MapThemeType.Hollywood : return BoltPrefabs.Filmset_DoorwayPrefab;
                    case MapThemeType.Hoosegow  : return BoltPrefabs.Prison_DoorwayPrefab;
                    case MapThemeType.Hospital  : return BoltPrefabs.hospital_DoorwayPrefab;
                    case MapThemeType.Hotel     : return BoltPrefabs.Hotel_DoorwayPrefab;
                    case MapThemeType.House     : return BoltPrefabs.Home_DoorwayPrefab;
                    // Default to Act2 because it is larger than Act1
                    default                     : return BoltPrefabs.hospital_DoorwayPrefab;
                }
            }
        }

        /// <summary>
        /// Reports whether a replacement doorway mesh is assigned. Unity's overloaded != also
        /// treats a destroyed object as null.
        /// </summary>
        public bool requireDoorMeshReplacement => this.doorwayMeshPrefab != null;
        #endregion

        #region Wall Attachment Resources
        [Header("Wall Attachments")]
        public List<Texture2D> posterImages;
        public List<GameObject> wallAttachments;
        public List<Texture2D> portraitImages;
        public List<Texture2D> landscapeImages;
        public List<Texture2D> squareImages;
        #endregion

        #region Special Spawn Resources

        [Header("Fake Walls")]
        public GameObject wallDrops;
        public GameObject wallIllusionSolid;

        [Header("Mannequins")]
        public GameObject mannequinPrefab;
        public Texture2D mannequinTexture;
        public AudioClip mannequinActivateClip;
        public AudioClip mannequinAttackClip;
        public AudioClip mannequinFlashedClip;
        public AudioClip mannequinDestroyedClip;
        public AudioClip mannequinPenaltyClip;

        #endregion

        /// <summary>
        /// Reports whether a skybox material is assigned, using the same Unity null test as
        /// requireDoorMeshReplacement.
        /// </summary>
        public bool useCustomSkybox { get { return this.customSkybox != null; } }
        public float nextAmbientMusicWaitDuration 
        {
            get {
                // The float Random.Range includes both ends, so the defaults of 40 and 15 give a
                // wait between 25 and 55 seconds. Each read draws a new value, so a caller that
                // needs the same wait twice must keep it. If the average is below the fudge, for
                // example 0 and 15, the result can be negative, down to -15.
                return this.ambientMusicWaitTimeAverage + UnityEngine.Random.Range(-this.ambientMusicWaitFudgeFactor, this.ambientMusicWaitFudgeFactor);
            }
        }
    }
}
