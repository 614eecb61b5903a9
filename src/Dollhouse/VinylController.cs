/*
 * Holds the vinyl records, keeps their unlocked flags in step with save data, and plays the chosen
 * one on an AudioSource. Awake registers this as the API's vinylPlayer. SetupVinyl needs save data
 * first: it copies the collected flags in, forces record 0 unlocked, and restores the last played
 * index from the "Vinyl" PlayerPrefs key. Switching records while active fades out and back in
 * through a coroutine. Unlocking by id also grants an achievement once every record is unlocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    public class VinylController : MonoBehaviour
    {
        private DollhouseAPI _api;
        [SerializeField]
        private AudioSource _audio;
        [SerializeField]
        private VinylData[] vinyls;
        /// <summary>
        /// Handle of the running fade coroutine, or null when none runs, so a new request can stop
        /// the old fade.
        /// </summary>
        private IEnumerator vinylTransitionIEnu;
        private void Awake()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.vinylPlayer = this;

            if (vinylTransitionIEnu != null){
                StopCoroutine(vinylTransitionIEnu);
                vinylTransitionIEnu = null;
            }
        }

        public VinylData[] GetRawVinylList(){
            return vinyls;
        }
        public List<VinylData> GetVinylList()
        {
            List<VinylData> temp = new List<VinylData>();
            for(int i=0; i < vinyls.Length; i++)
            {
                // The debug flag lists every record regardless of its unlock state.
                if(vinyls[i].unlocked || _api.gameManager.t_debug.enableAllCostume)
                {
                    temp.Add(vinyls[i]);
                }
            }

            return temp;
        }

        public void UnlockVinyl(string target){
            bool isAllUnlocked = true;
            for(int i=0; i < vinyls.Length; i++){
                if (target == vinyls[i].id)
                {
                    UnlockVinyl(i);
                }

                // Record i is checked after it may have been unlocked just above, so unlocking the
                // last missing record grants the achievement in the same call.
                if(vinyls[i].unlocked == false){
                    isAllUnlocked = false;
                }
            }
            if(isAllUnlocked){
                _api.statsManager.UnlockAchievement(AchievementType.SOUND_OF_MUSIC);
            }
        }
        
        public void UnlockVinyl(int target) {
            // The record array and the save array are checked separately, so differing lengths are
            // tolerated.
            if (target < vinyls.Length) { 
                vinyls[target].unlocked = true;
            }
            if (target < _api.saveWrapper.vinylCollected.Length) {
                _api.saveWrapper.vinylCollected[target] = true;
            }
        }

        public void SetupVinyl() { 
            if (_api.saveWrapper != null) {
                for (int i=0; i<vinyls.Length; i++)
                {
                    // Records beyond the saved array's length keep their serialized unlocked
                    // value.
                    if (i < _api.saveWrapper.vinylCollected.Length)
                    {
                        vinyls[i].unlocked = _api.saveWrapper.vinylCollected[i];
                    }
                }

                // Record 0 is always unlocked, both in memory and in the save data.
                UnlockVinyl(0);
                if (_audio != null) { 
                    int playingVinyl = PlayerPrefs.GetInt("Vinyl", 0);
                    // A stored index that is out of range or locked falls back to 0, e.g. stored 5
                    // with 4 records gives 0. The result is written back.
                    if (playingVinyl < vinyls.Length)
                    {
                        if (vinyls[playingVinyl].unlocked || _api.gameManager.t_debug.enableAllCostume)
                        {

                        }
                        else
                        {
                            playingVinyl = 0;
                        }
                    }
                    else
                    {
                        playingVinyl = 0;
                    }

                    PlayerPrefs.SetInt("Vinyl", playingVinyl);

                    // The clip is only assigned here; playback is not started.
                    _audio.clip = vinyls[playingVinyl].audioClip;
                }
            }
        }

        public void PlayTargetVinyl(string target)
        {
            for(int i=0; i < vinyls.Length; i++)
            {
                if(vinyls[i].id == target)
                {
                    PlayTargetVinyl(i);
                }
            }
        }

        public void PlayTargetVinyl(int target){
            if (target < vinyls.Length && _audio != null)
            {
                if (vinyls[target].unlocked || _api.gameManager.t_debug.enableAllCostume) {
                    // Asking for the clip already assigned does nothing, so the current record is
                    // not restarted.
                    if (vinyls[target].audioClip != _audio.clip) {

                        if(vinylTransitionIEnu != null){
                            StopCoroutine(vinylTransitionIEnu);
                            vinylTransitionIEnu = null;
                        }

                        for (int i=0; i<vinyls.Length; i++){
                            // The clip still assigned is skipped because it keeps playing during
                            // the fade-out.
                            if (i != target && vinyls[i].audioClip != _audio.clip) {
                                vinyls[i].Cleanup();
                            }
                        }

                        // A coroutine can't start on an inactive object, so the clip is switched
                        // at once without a fade.
                        if(gameObject.activeInHierarchy){
                            vinylTransitionIEnu = _PlayTargetVinyl(vinyls[target].audioClip);
                            StartCoroutine(vinylTransitionIEnu);
                        } else {
                            _audio.clip = vinyls[target].audioClip;
                            _audio.Play();
                        }
                    }
                }
            }
        }

        IEnumerator _PlayTargetVinyl(AudioClip target){
            // A null clip leaves the audio untouched and only clears the handle.
            if(target != null){
                float duration = 0.5f;
                float timer = Time.time + duration;
                float curVolume = _audio.volume;
                // timer holds the end time, so the fraction rises from 0 to 1 over 0.5 s, e.g.
                // 0.25 s in gives 0.5.
                while(timer >= Time.time){
                    _audio.volume = Mathf.SmoothStep(curVolume, 0f, (Time.time + duration - timer)/duration);
                    yield return new WaitForEndOfFrame();
                }

                _audio.volume = 0f;
                _audio.clip = target;
                _audio.Play();

                timer = Time.time + duration;
                while(timer >= Time.time){
                    _audio.volume = Mathf.SmoothStep(0f, 1f, (Time.time + duration - timer)/duration);
                    yield return new WaitForEndOfFrame();
                }
                // The fade-in always ends at full volume, whatever the volume was before the
                // switch.
                _audio.volume = 1f;

            }

            vinylTransitionIEnu = null;
        }
    }
}
