/*
 * Gives the Follow ability its effect: while it is active, the controlling player sees registered
 * footprints on a dedicated overlay camera. Footprint objects register themselves through
 * RegisterFootprint, and Setup clears the set between uses. EffectOn plays the animation and
 * starts EffectTracking. That coroutine adds the "Footprints" layer to the DoodleOverlay camera,
 * starts a coloured depth-ring sweep and shows each print. It hides the prints for the last tenth
 * of the duration, then removes the layer, disables the camera and calls EffectOff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class AbilityFollow_Marie : Ability
    {
        /// <summary>
        /// Colour passed to the DepthRingPass sweep when the effect starts.
        /// </summary>
        public Color visualEffectRingColor;
        public Shader red;

        [Header("Follow Specific Variables")]
        public float effectRange = 600f;
        public float highlightIntensity = 5f;

        /// <summary>
        /// A HashSet, so a footprint that registers twice is stored only once. Entries that Unity
        /// has destroyed are skipped where the set is iterated.
        /// </summary>
        HashSet<Footprint> footprints = new HashSet<Footprint>();

        void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }

        public override void Setup()
        {
            footprints.Clear();
        }

        public void RegisterFootprint(Footprint footPrint)
        {
            footprints.Add(footPrint);
        }

        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            if (animationID != -1)
            {
                PlayerController.PlayerController controller = playerEntity.GetComponent<PlayerController.PlayerController>();
                if (controller != null)
                {
                    controller.DoAbilityAnimation(animationID);
                
                } else
                {
                    Animator anim = playerEntity.GetComponentInChildren<Animator>();
                    if (anim != null)
                    { 
                        anim.SetTrigger("DoAbility");
                        anim.SetInteger("AbilityAnimID", animationID);
                    }
                }
            }
            // The start time is captured here and passed in, so the duration is measured from
            // activation on Bolt server time.
            StartCoroutine(EffectTracking(playerEntity, BoltNetwork.ServerTime));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity, float startTime)
        {
            Camera playerCam = null;
            Camera footstepCam = null;

            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                // The overlay camera is found by child name under the player camera. The footprint
                // layer is ORed into its mask, so layers it already renders are kept.
                footstepCam = playerCam.transform.transform.Find("DoodleOverlay").GetComponent<Camera>();
                footstepCam.cullingMask |= 1 << LayerMask.NameToLayer("Footprints");
                footstepCam.gameObject.SetActive(true);
                playerCam.GetComponent<DepthRingPass>().OnInvokeSweep(visualEffectRingColor);
                foreach (Footprint footPrint in footprints)
                {
                    if (footPrint == null) continue;
                    footPrint.ShowPrint(playerEntity);
                }
            }
            bool hidden = false;
            while (BoltNetwork.ServerTime - startTime < effectDuration) {
                float currDurationLeft = effectDuration - (BoltNetwork.ServerTime - startTime);

                // The prints hide once the time left falls to 10% of the duration, and only once.
                // With a 10 s duration they hide after 9 s. `playerCam` is set only for the
                // controlling player, so other peers never hide prints.
                if (playerCam && currDurationLeft <= effectDuration * 0.1f && !hidden)
                {
                    foreach (Footprint footPrint in footprints)
                    {
                        if (footPrint == null) continue;
                        footPrint.HidePrint(playerEntity);
                    }
                    hidden = true;
                }

                yield return new WaitForEndOfFrame();
            }

            if (footstepCam != null)
            {
                // Clears only the footprint bit from the mask before the overlay camera is
                // deactivated.
                footstepCam.cullingMask &= ~(1 << LayerMask.NameToLayer("Footprints"));
                footstepCam.gameObject.SetActive(false);
            }
            EffectOff(playerEntity);
        }
    }
}
