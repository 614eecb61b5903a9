/*
 * Gives a networked pickup a count of one and a synced transform when attached, and destroys it
 * across the network when a locally owned player interacts.
 */
using UnityEngine;
using Dollhouse;

public class BunnyPickupController : Bolt.EntityBehaviour<IPickupState>
{
    private DollhouseAPI _api;

    public override void Attached()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        state.count = 1;
        state.SetTransforms(state.transform, transform);
    }

    public void Interact(BoltEntity playerEntity)
    {
        if (!playerEntity.isOwner) return;

        BoltNetwork.Destroy(gameObject);
    }
}
