/*
 * On the first Player-tagged entry, fades in the eyelids, waits 0.3 seconds, then plays the
 * door-open clip once if both source and clip are assigned.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    public class MemoryLaneDoorTrigger : MonoBehaviour
    {
        [SerializeField] private AudioSource soundEffectSource;
        [SerializeField] private AudioClip doorOpenClip;

        private bool waiting = true;

        #region Unity Functions


        private void OnTriggerEnter(Collider target)
        {
            if (target.CompareTag("Player") && waiting)
            {
                StartCoroutine(DoorOpen());
                // Cleared so that later entries do nothing; the trigger object itself stays in the
                // scene.
                waiting = false;
            }
        }
        #endregion

        private IEnumerator DoorOpen()
        {
            var _api = Singleton<DollhouseAPI>.Instance;
            _api.UI.eyelidsController.FadeInEyelids(0.1f);
            yield return new WaitForSeconds(0.3f);

            if (soundEffectSource && doorOpenClip)
            {
                soundEffectSource.PlayOneShot(doorOpenClip);
            }
        }
    }
}
