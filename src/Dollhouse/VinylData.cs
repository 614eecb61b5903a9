/*
 * Serializable record for a vinyl entry. Its audio clip is loaded from Resources at audioPath on
 * first access and then cached; Cleanup unloads the cached clip and clears the cache, so the next
 * access loads it again.
 */
using UnityEngine;
using Dollhouse.AI;

namespace Dollhouse
{
    [System.Serializable]
    public class VinylData
    {
        public string id;
        public MonsterScareType type;
        public string nameLocalID;
        public string spritePath;    
        public string audioPath;
        private AudioClip _audioClip;

        public bool unlocked; //is one time, no lock/unlock status toggling
        public AudioClip audioClip
        {
            get
            {
                if(_audioClip == null)
                {
                    _audioClip = Resources.Load<AudioClip>(audioPath);
                }
                return _audioClip;
            }
        }
        public void Cleanup()
        {
            if(_audioClip != null)
            {
                Resources.UnloadAsset(_audioClip);
                _audioClip = null;
            }
        }
    }
}
