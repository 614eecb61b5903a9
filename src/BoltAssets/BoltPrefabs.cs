// Ids of the game's networked prefabs;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// One id per prefab the scripts name. No prefab is in the project: BoltNetwork.RegisterPrefab(id, prefab)
// supplies the object for an id.
using Bolt;

public static class BoltPrefabs
{
    public static readonly PrefabId PlayerControllerPrefab = new PrefabId(1);
    public static readonly PrefabId PlayerEntityStandIn = new PrefabId(2);
    public static readonly PrefabId PlayerDecoyPrefab = new PrefabId(3);
    public static readonly PrefabId DoodlePlayer = new PrefabId(4);
    public static readonly PrefabId DoodleCluePhrase = new PrefabId(5);
    public static readonly PrefabId ChalkPickup = new PrefabId(6);
    public static readonly PrefabId LensPickup = new PrefabId(7);
    public static readonly PrefabId EssenceBottle = new PrefabId(8);
    public static readonly PrefabId SegmentedKey = new PrefabId(9);
    public static readonly PrefabId RepairKitPickup = new PrefabId(10);
    public static readonly PrefabId BronzeStarPickup = new PrefabId(11);
    public static readonly PrefabId SilverStarPickup = new PrefabId(12);
    public static readonly PrefabId Recording = new PrefabId(13);
    public static readonly PrefabId RecordingStationPurify = new PrefabId(14);
    public static readonly PrefabId RecordingStationCleanse = new PrefabId(15);
    public static readonly PrefabId RecordingStationBlacklist = new PrefabId(16);
    public static readonly PrefabId Limbo_DoorwayPrefab = new PrefabId(17);
    public static readonly PrefabId Hedge_DoorwayPrefab = new PrefabId(18);
    public static readonly PrefabId Cage_DoorwayPrefab = new PrefabId(19);
    public static readonly PrefabId Filmset_DoorwayPrefab = new PrefabId(20);
    public static readonly PrefabId Prison_DoorwayPrefab = new PrefabId(21);
    public static readonly PrefabId hospital_DoorwayPrefab = new PrefabId(22);
    public static readonly PrefabId Hotel_DoorwayPrefab = new PrefabId(23);
    public static readonly PrefabId Home_DoorwayPrefab = new PrefabId(24);
}
