/*
 * Moves the owning player toward an aimed target and plays a two-second field-of-view pulse on the
 * controlling client's camera. CanIUse accepts only hits within 500 units on the serialized mask
 * whose rigidbody is on the Interactive layer and carries a RecordingController. EffectOn starts
 * the lens coroutine on every client but moves the player only on the owner. The move uses a fresh
 * camera raycast, not the hit CanIUse returned, and the coroutine ends the ability with EffectOff
 * after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
	public class AbilityMonsterTeleport : Ability
	{
        [Header("Monster Teleport specific Section")]
        [SerializeField]
        private LayerMask raycastMask;
        [SerializeField]
        private float minFoV = 55f;
        [SerializeField]
        private float maxFoV = 70f;
        [SerializeField]
        private float distortSpeed = 5f;

        public AbilityMonsterTeleport()
		{

		}

		/// <summary>
		/// Physics.Raycast always assigns the out hit, so callers receive it even when false is
		/// returned; a hit with no rigidbody, such as a static collider, is rejected.
		/// </summary>
		public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
		{
			if (Physics.Raycast(ray, out hit, 500f, raycastMask))
			{
				if (hit.rigidbody == null)
					return false;

				if (hit.rigidbody.gameObject.layer == LayerMask.NameToLayer("Interactive") &&
					hit.rigidbody.GetComponent<RecordingController>() != null)
				{
					// Based on the raycast hit, indicated whether the ability can be used
					// and pass the original hit so that the Player Controller can grab it
					// further effects will be executed in the FireAbility function
					
					return true;
				}
			}
			
			return false;
		}

		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);
            // Do some timed lens effects until at least the safe time has passed first
            StartCoroutine(TrackingEffect(playerEntity));
            if (!playerEntity.isOwner)
                return;

            var playerCamera = playerEntity.GetComponentInChildren<Camera>(true);
			var ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);

            // Only shift to player's targeted
            // mannequin
            RaycastHit hit;
            if (Physics.Raycast (
                ray, out hit, 500f, raycastMask
            )) {
                // The landing spot is six units back along the camera's forward from the hit
                // point, with height forced to zero. For example, a hit at (10,3,20) while looking
                // along +Z lands at (10,0,14). A miss leaves the player where they are.
                var mannP = hit.point -  playerCamera.transform.forward * 6;
                mannP.y = 0; // Doesn't Jump Up in the Air
                playerEntity.transform.position = mannP;
            }
		}

        private IEnumerator TrackingEffect(BoltEntity playerEntity)
        {
            if (!playerEntity.hasControl)
                yield break;

            // Because of the hasControl check above, only the controlling client's camera, read
            // from the local player, is changed.
            var playerCam = _api.localPlayer.playerCam;

            _api.swarmManager.lensDamage.Shock(); // Audio Effect
            float defaultFoV = playerCam.fieldOfView;
            var startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < 2f)
            {
                // Progress bands: widen toward maxFoV before 0.4 s, narrow toward minFoV until 0.8
                // s, then ease back to the FoV captured at the start. Each Lerp closes
                // Time.deltaTime * distortSpeed of the remaining gap, about 8% per frame at 60 fps
                // with speed 5, so targets are approached rather than hit exactly.
                var curProgress = BoltNetwork.ServerTime - startTime;

                if (curProgress < 0.4f && playerCam.fieldOfView < maxFoV)
                {
                    playerCam.fieldOfView = Mathf.Lerp(
                                                playerCam.fieldOfView,
                                                maxFoV,
                                                Time.deltaTime * distortSpeed
                                            );
                }
                else if (curProgress >= 0.4f && curProgress < 0.8f) 
                {
                    playerCam.fieldOfView = Mathf.Lerp(
                                                playerCam.fieldOfView,
                                                minFoV,
                                                Time.deltaTime * distortSpeed
                                            );
                }
                else if (curProgress >= 0.8f) 
                {
                    playerCam.fieldOfView = Mathf.Lerp(
                                                playerCam.fieldOfView,
                                                defaultFoV,
                                                Time.deltaTime * distortSpeed
                                            );
                }

                yield return new WaitForEndOfFrame();
            }

            EffectOff(playerEntity);
            yield break;
        }
	}
}
