/*
 * Exposes inspector-tuned values for key-related augments, along with a sound method that runs
 * only when an audio source is set.
 */
using UnityEngine;

namespace Dollhouse
{
    public class AugmentsKeys : MonoBehaviour
    {

        [Header("Spares Section")]
        [Range(.01f, .5f)] public float spares_pickupChance;

        [Header("Iron-Pick Section")]
        [Range(2, 4)] public int ironPick_bonusSpacing = 2;
        [Header("Slam Section")]
        [Range(.50f, .99f)] public float slam_bonusSpeedUp = .8f;
        [Header("Keytra Section")]
        [Range(10, 180)] public float keytra_pickupCooldownDuration = 90f;

        AudioSource audioSource;

        public void PlaySfx(int id)
        {
            if (audioSource)
            {
                switch (id)
                {
                    default:
                        break;
                }
            }
        }
    }
}
