/*
 * Runs a gate's whole life as one coroutine: fades its meshes in, slides the wall from startPos to
 * endPos, holds it there for existDuration, slides it back, fades out and destroys the object.
 * Each timed phase counts from startTime, and while global pausing is on and the local player is
 * paused, startTime is pushed forward so the phase stops advancing.
 */
using System.Collections;
using UnityEngine;
using Dollhouse;

public class PrisonGateController : MonoBehaviour
{
    /// <summary>
    /// Seconds the wall stays raised between the two slides, not counting paused time.
    /// </summary>
    [SerializeField] private float existDuration = 30.0f;
    [SerializeField] private float animDuration = 0.2f;

    /// <summary>
    /// Local positions of the wall, which starts at startPos and rests at endPos.
    /// </summary>
    [SerializeField] private Vector3 startPos = Vector3.zero;
    [SerializeField] private Vector3 endPos = Vector3.zero;

    [SerializeField] private Transform wallTransform;

    [SerializeField] private AudioClip inClip;
    [SerializeField] private AudioClip outClip;

    private DollhouseAPI _api = null;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so the whole sequence begins once after the
    /// object is created.
    /// </summary>
    private IEnumerator Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;

        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        ParticleSystem particles = GetComponentInChildren<ParticleSystem>();
        AudioSource audioSource = GetComponentInChildren<AudioSource>();

        if (audioSource && inClip)
        {
            audioSource.PlayOneShot(inClip);
        }

        // One block serves every renderer because GetPropertyBlock refills it from that renderer
        // before each change.
        MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();


        float startTime = Time.time;
        while(Time.time - startTime < .25f)
        {
            foreach(MeshRenderer renderer in renderers)
            {
                // Fades _Cutoff from 1 to 0 over 0.25 s; at 0.1 s elapsed it is 1 - 0.4 = 0.6.
                float curVal = Mathf.Clamp01(1.0f - ((Time.time - startTime) / .25f));
                renderer.GetPropertyBlock(_propBlock);
                _propBlock.SetFloat("_Cutoff", curVal);
                renderer.SetPropertyBlock(_propBlock);
            }
            yield return new WaitForEndOfFrame();
        }
        
        // The fade loop can exit before reaching 0, so the final value is written explicitly.
        foreach (MeshRenderer renderer in renderers)
        {
            renderer.GetPropertyBlock(_propBlock);
            _propBlock.SetFloat("_Cutoff", 0.0f);
            renderer.SetPropertyBlock(_propBlock);
        }

        startTime = Time.time;
        while (Time.time - startTime < animDuration)
        {
            if(_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                // Moving startTime by the step length keeps elapsed time unchanged while paused.
                startTime += Time.fixedDeltaTime;
            }
            float curVal = (Time.time - startTime) / animDuration;
            wallTransform.localPosition = Vector3.Lerp(startPos, endPos, curVal);

            yield return new WaitForFixedUpdate();
        }
        // The last step runs with curVal below 1, so the wall is snapped exactly to endPos.
        wallTransform.localPosition = endPos;

        if(particles)
        {
            particles.Emit(20);
        }

        startTime = Time.time;

        while (Time.time - startTime < existDuration)
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                startTime += Time.deltaTime;
            }
            yield return new WaitForEndOfFrame();
        }

        if (audioSource && outClip)
        {
            audioSource.PlayOneShot(outClip);
        }

        if (particles)
        {
            particles.Emit(20);
        }

        startTime = Time.time;
        while (Time.time - startTime < animDuration)
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                startTime += Time.fixedDeltaTime;
            }
            float curVal = (Time.time - startTime) / animDuration;
            // Mathfx.Sinerp reshapes the progress before the lerp back toward startPos.
            float animVal = Mathfx.Sinerp(0.0f, 1.0f, curVal);
            wallTransform.localPosition = Vector3.Lerp(endPos, startPos, animVal);

            yield return new WaitForFixedUpdate();
        }
        wallTransform.localPosition = startPos;

        // startTime is not reset here, so this 5 s wait counts from the start of the retraction;
        // with animDuration 0.2 it adds about 4.8 s.
        while (Time.time - startTime < 5.0f)
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                startTime += Time.fixedDeltaTime;
            }
            yield return new WaitForFixedUpdate();
        }

        startTime = Time.time;
        while (Time.time - startTime < .25f)
        {
            foreach (MeshRenderer renderer in renderers)
            {
                // Reverse fade, with _Cutoff rising from 0 to 1 over 0.25 s.
                float curVal = Mathf.Clamp01((Time.time - startTime) / .25f);
                renderer.GetPropertyBlock(_propBlock);
                _propBlock.SetFloat("_Cutoff", curVal);
                renderer.SetPropertyBlock(_propBlock);
            }
            yield return new WaitForEndOfFrame();
        }

        foreach (MeshRenderer renderer in renderers)
        {
            renderer.GetPropertyBlock(_propBlock);
            _propBlock.SetFloat("_Cutoff", 1.0f);
            renderer.SetPropertyBlock(_propBlock);
        }

        yield return new WaitForSeconds(1.0f);
        // Destruction is scheduled 20 s after this call, so the object is removed about 21 s after
        // the fade-out ends.
        Destroy(gameObject, 20.0f);
    }
}
