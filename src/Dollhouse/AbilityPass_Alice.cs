/*
 * Pass-type ability that acts on every enabled door within range of the player. On the owning peer
 * each door is unlocked if locked, then slammed shut if open or opened if closed; on every peer
 * the door flashes and is tracked for that player. A coroutine plays the ability animation, calls
 * the base EffectOn, and after 0.15 s disables interaction on the tracked doors. It then waits for
 * the effect duration, stretched while the game is globally paused, and calls EffectOff, which
 * flashes and re-enables those doors and drops the list.
 */
using Bolt;
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Dollhouse
{
	public class AbilityPass_Alice : Ability
	{
        [Header("Open Specific Variables")]
        public float range = 45;
        private Dictionary<BoltEntity, List<DoorController>> trackedDoors = new Dictionary<BoltEntity, List<DoorController>>();

		public override void EffectOn (BoltEntity playerEntity)
        {
            // A new trigger replaces any list already held for this player.
            trackedDoors[playerEntity] = new List<DoorController>();
            foreach (DoorController door in _api.doorsManager.doors)
            {
                if (door.isDisabled)
                    continue;

                // Distance is measured from playerEntity.
                if (Vector3.Distance(door.transform.position, playerEntity.transform.position) < range)
                {
                    // Unlocks any locked doors and then closes or opens the door

					if (playerEntity.isOwner) {
						// Door state is changed only on the owning peer, and the other peers only
						// flash and track.
						BoltEntity doorEntity = door.GetComponent<BoltEntity> ();
						IDoorState doorState = doorEntity.GetState<IDoorState> ();

						if (doorState.isLocked) {
							doorState.isLocked = false;
							doorState.DoorUnlocked ();
						}

						if (door.isOpen) {
							door.SlamClose ();
						} else {
							door.Open ();
						}
					}
                    trackedDoors[playerEntity].Add(door);
                    door.Flash();
                }
            }
            StartCoroutine(TrackedEffect(playerEntity));
		}

        IEnumerator TrackedEffect(BoltEntity playerEntity)
        {
            if (animationID != -1)
            {
                PlayerController.PlayerController pController = playerEntity.GetComponent<PlayerController.PlayerController>();
                if(pController != null)
                {
                    pController.DoAbilityAnimation(animationID);
                }
                else
                {
                    // Entities without a PlayerController fall back to driving any child Animator
                    // directly.
                    Animator pAnimator = playerEntity.GetComponentInChildren<Animator>();
                    if(pAnimator != null)
                    {
                        pAnimator.SetTrigger("DoAbility");
                        pAnimator.SetInteger("AbilityAnimID", animationID);
                    }
                }
            }
			base.EffectOn (playerEntity);
			// The short delay lets the toggled doors start moving before interaction is disabled
			// on them.
			yield return new WaitForSeconds(.15f);

            List<DoorController> doors = trackedDoors[playerEntity];

            foreach(DoorController door in doors)
            {
				door.DisableInteractivity (false);
            }

            float startTime = Time.time;
            while (Time.time - startTime < effectDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                    startTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            EffectOff(playerEntity);
        }

		public override void EffectOff(BoltEntity playerEntity)
		{
            base.EffectOff(playerEntity);

            List<DoorController> doors = trackedDoors[playerEntity];

            foreach (DoorController door in doors)
            {
                door.Flash();
                door.EnableInteractivity();
            }
            doors.Clear();

            // The list is removed so the next EffectOn starts fresh for this player.
            trackedDoors.Remove(playerEntity);
		}
	}
}
