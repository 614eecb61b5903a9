/*
 * Spawns tutorial pickups over the network with BoltNetwork.Instantiate at assigned spawn points
 * and controls when players can use them. Each spawned pickup is told at once to disable its
 * interactivity. EnableTarget or EnableAll later send EnableInteractivity and GiveAttention
 * messages to the stored instances. SpawnThings spawns only the repair kit, which
 * GetSpawnedRepairKit returns.
 */
using UnityEngine;

namespace Dollhouse
{
public class TutorialPickupSpawnerController : MonoBehaviour
{
    [SerializeField]
    Transform chalkSpawnTarget;
    [SerializeField]
    Transform bottleSpawnTarget;
    [SerializeField]
    Transform keySpawnTarget;
    [SerializeField]
    Transform lensSpawnTarget;
    [SerializeField]
    Transform rkSpawnTarget;

    GameObject chkInstance;
    GameObject botInstance;
    GameObject keyInstance;
    GameObject lnsInstance;
    GameObject rpkInstance;

    public void SpawnThings()
    {
        // If rkSpawnTarget is unset, SpawnAt returns null and nothing is spawned; EnableTarget and
        // EnableAll then skip the repair kit.
        rpkInstance = SpawnAt( BoltPrefabs.RepairKitPickup, rkSpawnTarget );

    }

    public GameObject GetSpawnedRepairKit()
    {
        return rpkInstance;
    }

    public void EnableTarget( Bolt.PrefabId id )
    {
        GameObject target = null;

        // PrefabIds are compared one by one; an id matching none of the five, or a slot whose
        // instance is null, makes the method return without sending anything.
        if ( id == BoltPrefabs.ChalkPickup )
        {
            target = chkInstance;
        }
        else if ( id == BoltPrefabs.EssenceBottle )
        {
            target = botInstance;
        }
        else if ( id == BoltPrefabs.SegmentedKey )
        {
            target = keyInstance;
        }
        else if ( id == BoltPrefabs.LensPickup )
        {
            target = lnsInstance;
        }
        else if ( id == BoltPrefabs.RepairKitPickup )
        {
            target = rpkInstance;
        }

        if ( target == null )
            return;
            
        // DontRequireReceiver lets a pickup without a matching method ignore the message instead
        // of logging an error.
        target.SendMessage("EnableInteractivity", SendMessageOptions.DontRequireReceiver);
        target.SendMessage("GiveAttention", SendMessageOptions.DontRequireReceiver);
    }

    public void EnableAll()
    {
        if ( chkInstance != null )
        {
            chkInstance.SendMessage("EnableInteractivity", SendMessageOptions.DontRequireReceiver);
            chkInstance.SendMessage("GiveAttention", SendMessageOptions.DontRequireReceiver);
        }
        if ( botInstance != null )
        {
            botInstance.SendMessage("EnableInteractivity", SendMessageOptions.DontRequireReceiver); 
            botInstance.SendMessage("GiveAttention", SendMessageOptions.DontRequireReceiver);
        }
        if ( keyInstance != null )
        {
            keyInstance.SendMessage("EnableInteractivity", SendMessageOptions.DontRequireReceiver); 
            keyInstance.SendMessage("GiveAttention", SendMessageOptions.DontRequireReceiver);
        }
        if ( lnsInstance != null )
        {
            lnsInstance.SendMessage("EnableInteractivity", SendMessageOptions.DontRequireReceiver); 
            lnsInstance.SendMessage("GiveAttention", SendMessageOptions.DontRequireReceiver);
        }
        if ( rpkInstance != null )
        {
            rpkInstance.SendMessage("EnableInteractivity", SendMessageOptions.DontRequireReceiver); 
            rpkInstance.SendMessage("GiveAttention", SendMessageOptions.DontRequireReceiver);
        }
    }

    GameObject SpawnAt( Bolt.PrefabId id, Transform target )
    {
        if ( target == null )
            return null;

        GameObject r = (GameObject)BoltNetwork.Instantiate(id, target.position, target.rotation );
        // Sent right after instantiation so the pickup starts unusable until one of the enable
        // methods is called.
        r.SendMessage( "DisableInteractivity", SendMessageOptions.DontRequireReceiver );

        return r;
    }

}
}
