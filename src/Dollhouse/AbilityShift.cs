/*
 * Blinks the owning player toward a mannequin they aim at and plays a two-second field-of-view
 * pulse. CanIUse needs an unmasked raycast within blinkRange whose collider is tagged Mannequin.
 * EffectOn then casts its own camera ray to the same range and moves only the owning entity.
 * TrackingEffect runs on every client, but only the controlling one plays the shock sound and
 * bends the camera, and every client calls EffectOff when the two seconds end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
	public class AbilityShift : Ability
	{
        /// <summary>
        /// blinkRange limits both the eligibility raycast and the teleport raycast, so changing it
        /// affects both.
        /// </summary>
        [Header("Shift Specific Variables")]
        [Range (12.8f, 190f)]
        public float        blinkRange      = 128f;
        public float        minFoV          = 45f;
        public float        maxFoV          = 120f;
        public float        distortSpeed    = 5f;

		public AbilityShift()
		{

		}

        public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
		{
			if (Physics.Raycast(ray, out hit, blinkRange) &&
				hit.collider.transform.tag == "Mannequin")
			{
				// Based on the raycast hit, indicated whether the ability can be used
				// and pass the original hit so that the Player Controller can grab it
				// further effects will be executed in the FireAbility function
				return true;
			}
			
			return false;

		}

		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);

            // Do some timed lens effects until at least the safe time has passed first
            StartCoroutine(TrackingEffect(playerEntity));

            // Do the teleport effect
            if (!playerEntity.isOwner)
                return;

            var playerCamera = playerEntity.GetComponentInChildren<Camera>(true);
            var shiftRay = new Ray(playerCamera.transform.position, playerCamera.transform.forward);

            RaycastHit hit;
            if (Physics.Raycast(
                    shiftRay, 
                    out hit, blinkRange
                )) 
            {
                // The player lands six units short of the hit along the camera's facing, at height
                // zero; a hit at (0,5,50) looking along +Z lands at (0,0,44). This ray has no tag
                // check, so the landing is measured from whatever collider it hits first.
                var mannP = hit.point -  playerCamera.transform.forward * 6;
                mannP.y = 0; // Doesn't Jump Up in the Air

                playerEntity.transform.position = mannP;
            }
		}

        private IEnumerator TrackingEffect(BoltEntity playerEntity)
        { 
            // The camera always belongs to the local player, even when another entity triggered
            // this, which is why each FoV write is gated on hasControl.
            var playerCam = _api.localPlayer.playerCam;

            if (playerEntity.hasControl)
            {
                _api.swarmManager.lensDamage.Shock(); // Audio Effect
            }

            float defaultFoV = playerCam.fieldOfView;
            var startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < 2f)
            {
                // Adding each paused frame's delta to the start time stops both the two-second
                // window and the FoV bands from advancing while paused.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                    startTime += Time.deltaTime;

                if (playerEntity.hasControl)
                {
                    // Bands: move toward maxFoV before 0.4 s while below it, toward minFoV until
                    // 0.8 s, then back to the captured default. Each Lerp closes Time.deltaTime *
                    // distortSpeed of the gap.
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
                }
                yield return new WaitForEndOfFrame();
            }

            EffectOff(playerEntity);
        }
	}
}
