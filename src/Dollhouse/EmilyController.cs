/*
 * On Awake, spawns a taunt-prefab voice source nine units above this object as its child, and
 * turns the child light off after storing its intensity.
 */
using UnityEngine;

namespace Dollhouse
{
    public class EmilyController : MonoBehaviour {
        AudioSource _voiceSource;
        public AudioSource voiceSource { get { return _voiceSource; } }

        Light _light;
        float defaultIntensity;

        void Awake() {
            DollhouseAPI _api = Singleton<DollhouseAPI>.Instance;

            GameObject voiceSource = Instantiate(_api.swarmManager.tauntAudioSourcePrefab, transform.position + Vector3.up * 9, transform.rotation) as GameObject;
            voiceSource.transform.SetParent(transform);

            _voiceSource = voiceSource.GetComponent<AudioSource>();

            _light = GetComponentInChildren<Light>();
            defaultIntensity = _light.intensity;
            _light.intensity = 0;
        }

        public void SetLight(float value) {
            // The input is clamped, so 0.5 gives half the stored intensity and 2 gives all of it.
            _light.intensity = defaultIntensity * Mathf.Clamp01(value);
        }
    }
}
