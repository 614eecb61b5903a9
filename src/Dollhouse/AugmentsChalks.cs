/*
 * Holds inspector-tuned numbers for chalk augments, each kept inside its Range slider, and plays
 * the erase and caution trigger sounds on request. Awake caches the AudioSource that PlaySfx plays
 * through.
 */
using UnityEngine;

namespace Dollhouse
{
    public class AugmentsChalks : MonoBehaviour
    {
        [SerializeField] private AudioClip erase_triggerClip;
        [SerializeField] private AudioClip caution_triggerClip;
        
        private AudioSource audioSource;
        

        // Section: EXTEND
        [Header("Extend Section")]
        [Range(2, 4)]
        public float extend_rangeMultiplier = 3;

        // Section: ERASE
        [Header("Erase Section")]
        [Range(0.5f, 1)]
        public float erase_slowMultiplier = 0.6f;
        [Range(2, 10)]
        public float erase_slowDuration = 2;

        // Section: VARIETY
        [Header("Variety Section")]
        [Range(0.01f, 0.4f)]
        public float variety_pickupChance = 0.20f;

        // Section: CHALKRA
        [Header("Chalkra Section")]
        [Range(10, 180)]
        public float chalkra_refillDuration = 90;

        // Section: CAUTION
        [Header("Caution Section")]
        [Range(1, 5)]
        public float caution_revealDuration = 2;
        
        // Section: Memorize
        [Header("Memorize Section")]
        [Range(1, 5)]
        public int memorize_additionalDoodleCount = 2;

        #region Chalk Audio Stuff
        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Picks a clip by id: 1 gives the erase clip, 5 gives the caution clip, and any other id
        /// plays nothing.
        /// </summary>
        public void PlaySfx(int id)
        {
            // Without an AudioSource on this object no id plays anything.
            if (!audioSource) return;

            switch (id)
            {
                case 1:
                {
                    // Each clip is checked separately, so an unassigned clip silently skips only
                    // its own id; PlayOneShot lets repeated triggers overlap instead of cutting
                    // each other off.
                    if (erase_triggerClip)
                        audioSource.PlayOneShot(erase_triggerClip);
                    break;
                }
                case 5:
                    if (caution_triggerClip)
                        audioSource.PlayOneShot(caution_triggerClip);
                    break;
            }
        }
        #endregion

    }
}
