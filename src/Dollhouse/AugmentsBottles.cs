/*
 * Holds inspector-tuned numbers for bottle augments, each kept inside its Range slider, plus a
 * sound hook keyed by an integer id.
 */
using UnityEngine;

namespace Dollhouse
{
    public class AugmentsBottles : MonoBehaviour
    {
        // [BOTTLE THINGS]
        private AudioSource audioSource;

        // Section: INTELLECT
        [Header("Intellect Section")]
        [Range(0.01f, 0.3f)]
        public float intellectCooldownModifier = 0.05f;

        // Section: Aromas
        [Header("Aromas Section")]
        [Range(0.05f, 0.3f)]
        public float aromas_pickupChance = 0.20f;

        // Section: Bottra
        [Header("Bottra Section")]
        [Range(10, 180)]
        public float bottra_refillDuration = 90f;

        // Section: LACut
        [Header("LACut Section")]
        [Range(1, 3)]
        public int lacut_refundCount = 1;

        #region Bottle Any Augments

        private void Awake()
        {
            // Caches the AudioSource on this same object; it can be null, which PlaySfx checks
            // for.
            audioSource = GetComponent<AudioSource>();
        }
        public void PlaySfx(int id)
        {
            // Unity's overloaded bool test returns early when no AudioSource was found in Awake.
            if (!audioSource) return;

            switch (id)
            {

            }
        }
        #endregion

    }
}
