/*
 * TV channel puzzle in which each interaction steps the screen to the next channel texture until
 * it shows the target channel. Start picks a random starting channel, shows defaultTex and keeps
 * the TV non-interactive with static playing. OnPuzzleStart makes it interactive and shows the
 * current channel; OnPuzzleFinish locks it on finishTex and silences it. SetTargetChannel rerolls
 * the starting channel away from the target, and complete reports whether they match. Each change
 * runs _ChangeChannel, which flashes defaultTex, animates shader offsets, then goes back to
 * static.
 */
using System.Collections;
using Dollhouse;
using UnityEngine;
using UnityEngine.Serialization;

public class TVPuzzleController : MonoBehaviour {

    private DollhouseAPI _api;

    public Texture defaultTex;
    public Texture finishTex;
    public Texture[] channels;

    /// <summary>
    /// Keeps inspector values that were saved under the old field name renderer.
    /// </summary>
    [FormerlySerializedAs("renderer")] [SerializeField]
    private Renderer puzzleRenderer;
    [SerializeField] private GameObject interactTriggers;
    [SerializeField] private GameObject screenLight;
    [SerializeField] private Renderer tvScreen;

    [Header("Focus")]
    [SerializeField] [Range(0, 1)] private float maxGlowVal = 0.5f;
    [SerializeField] [Range(0, 1)] private float minGlowVal = 0;

    [Header("Audio")]
    [SerializeField] private AudioSource sound;
    [SerializeField] private AudioClip staticAudio;
    [SerializeField] private AudioClip channelChangeAudio;

    private float curEmission;

    public bool isPuzzle = true;

    private int currentChannel;
    private int targetChannel;

    private IEnumerator channelChangeIEnu;
    private IEnumerator _lerpIenu;

    /// <summary>
    /// Always false once SetNotPuzzle has cleared isPuzzle, even when the channels match.
    /// </summary>
    public bool complete {
        get {
            return (currentChannel == targetChannel) && isPuzzle;
        }
    }

    private void Start() {
        if (_api == null)
            _api = Singleton<DollhouseAPI>.Instance;

        if (channelChangeIEnu != null) {
            StopCoroutine(channelChangeIEnu);
            channelChangeIEnu = null;
        }

        isPuzzle = true;
        // Random.Range with ints excludes the upper bound, so the start channel is a valid index
        // whenever channels is not empty.
        currentChannel = Random.Range(0, channels.Length);

        tvScreen.material.SetTexture("_MainTex", defaultTex);
        tvScreen.material.SetTexture("_EmissionMap", defaultTex);

        gameObject.layer = LayerMask.NameToLayer("Default");
        puzzleRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        screenLight.SetActive(false);
        tvScreen.material.DisableKeyword("_EMISSION");

        if (interactTriggers != null)
            interactTriggers.SetActive(false);

        PlayStaticSound();
    }

    public void OnPuzzleStart() {
        if (isPuzzle) {
            gameObject.layer = LayerMask.NameToLayer("Interactive");
            puzzleRenderer.gameObject.layer = LayerMask.NameToLayer("Interactive");
            screenLight.SetActive(true);
            tvScreen.material.EnableKeyword("_EMISSION");
            tvScreen.material.SetTexture("_MainTex", channels[currentChannel]);
            tvScreen.material.SetTexture("_EmissionMap", channels[currentChannel]);
            // LinearToGammaSpace(1) is 1, so the screen glows at full white while the puzzle runs.
            tvScreen.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(1));

            if (interactTriggers != null)
                interactTriggers.SetActive(true);

            PlayStaticSound();
        }
    }

    public void OnPuzzleFinish() {
        if (channelChangeIEnu != null) {
            StopCoroutine(channelChangeIEnu);
            channelChangeIEnu = null;
        }

        gameObject.layer = LayerMask.NameToLayer("Default");
        puzzleRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        screenLight.SetActive(false);
        tvScreen.material.DisableKeyword("_EMISSION");

        if (interactTriggers != null)
            interactTriggers.SetActive(false);

        tvScreen.material.SetTexture("_MainTex", finishTex);
        tvScreen.material.SetTexture("_EmissionMap", finishTex);
        // LinearToGammaSpace(0) is 0, which leaves the finished screen with black emission.
        tvScreen.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(0));



        StopSound();
    }

    public void SetNotPuzzle() {
        isPuzzle = false;
        SetCurrentChannel(targetChannel);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Rerolls the current channel until it differs from the target, so the puzzle never starts
    /// solved. For example, with 4 channels, target 2 and current 2, it draws again until it gets
    /// 0, 1 or 3. With one channel the loop is skipped.
    /// </summary>
    public void SetTargetChannel(int target) {
        targetChannel = Mathf.Clamp(target, 0, channels.Length);
        while (currentChannel == targetChannel && channels.Length > 1) {
            currentChannel = Random.Range(0, channels.Length);
        }
    }

    public void SetCurrentChannel(int target) {
        currentChannel = target;
        // Wraps the index into range: with 4 channels, 4 becomes 0 and -1 becomes 3. An empty
        // array leaves the value as given.
        while (currentChannel >= channels.Length && channels.Length > 0) {
            currentChannel -= channels.Length;
        }
        while (currentChannel < 0 && channels.Length > 0) {
            currentChannel += channels.Length;
        }

        // Restarts the change animation so rapid presses always end on the latest channel.
        if (channelChangeIEnu != null)
            StopCoroutine(channelChangeIEnu);

        channelChangeIEnu = _ChangeChannel();
        StartCoroutine(channelChangeIEnu);
    }

    private IEnumerator _ChangeChannel() {
        PlayChannelChangeSound();

        tvScreen.material.SetTexture("_MainTex", defaultTex);
        tvScreen.material.SetTexture("_EmissionMap", defaultTex);

        // The default texture shows for about 0.02 s as a flash between channels.
        yield return new WaitForSeconds(0.02f);

        tvScreen.material.SetTexture("_MainTex", channels[currentChannel]);
        tvScreen.material.SetTexture("_EmissionMap", channels[currentChannel]);
        // Starts the vertical offset at a random 0.5–0.7. Each unpaused frame then removes a
        // random part of it, e.g. 0.6 minus anything up to 0.6, so it settles toward 0.
        tvScreen.material.SetFloat("_OffsetPosY", Random.Range(0.5f, 0.7f));

        float animDuration = .35f;
        float startTime = Time.time;

        while (Time.time - startTime < animDuration) {
            if ((_api.enableGlobalPausing) && (_api.localPlayer.paused)) { //PAUSE!
                yield return new WaitForEndOfFrame();
            } else { //do following
                float offsetPosY = tvScreen.material.GetFloat("_OffsetPosY");
                if (offsetPosY > 0) {
                    tvScreen.material.SetFloat("_OffsetPosY", offsetPosY - Random.Range(0, offsetPosY));
                }
                else if (offsetPosY < 0) {
                    tvScreen.material.SetFloat("_OffsetPosY", offsetPosY + Random.Range(0, -offsetPosY));
                }

                // Distortion rises linearly from 20 to 1000 over 0.35 s. Halfway, at 0.175 s, it
                // is 510.
                float progress = Mathf.Lerp(20, 1000, ((Time.time - startTime) / animDuration));
                tvScreen.material.SetFloat("_OffsetDistortion", progress);
                yield return new WaitForEndOfFrame();
            }
        }


        // Sets the exact end values, since the loop can exit before reaching them.
        tvScreen.material.SetFloat("_OffsetDistortion", 1000);
        tvScreen.material.SetFloat("_OffsetPosY", 0);


        PlayStaticSound();
    }

    private void PlayStaticSound() {
        // Playing requires an enabled AudioSource, while StopSound only needs a non-null one.
        if (sound != null && sound.enabled) {
            sound.clip = staticAudio;
            sound.loop = true;
            sound.Play();
        }
    }

    private void PlayChannelChangeSound() {
        if (sound != null && sound.enabled) {
            sound.clip = channelChangeAudio;
            sound.loop = false;
            sound.Play();
        }
    }

    private void StopSound() {
        if (sound != null) {
            sound.loop = false;
            sound.Stop();
        }
    }

    /// <summary>
    /// Each use advances one channel and wraps around. Only landing exactly on the target removes
    /// the HUD objective, which is keyed by this TV's position.
    /// </summary>
    public void Interact() {
        SetCurrentChannel(currentChannel + 1);

        if (currentChannel == targetChannel)
            _api.UI.hudDisplay.RemoveTargetPuzzleObjective(this.transform.position);
    }

    public void Focus() {
        _api.UI.hudDisplay.ShowMessageHint("tvpuzzle");
        if (_lerpIenu != null)
            StopCoroutine(_lerpIenu);

        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }

    public void Unfocus() {
        _api.UI.hudDisplay.HideMessageHintLine();
        if (_lerpIenu != null)
            StopCoroutine(_lerpIenu);

        _lerpIenu = LerpMeshEmission(minGlowVal);
        StartCoroutine(_lerpIenu);
    }

    /// <summary>
    /// Eases the focus glow on puzzleRenderer by deltaTime*5 of the remaining gap per frame and
    /// snaps once within 0.01. The material writes are skipped while the renderer is missing.
    /// </summary>
    private IEnumerator LerpMeshEmission(float lerpTarget) {
        Renderer rend = puzzleRenderer.GetComponent<Renderer>();
        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
            curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);
            if (rend) {
                rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }
            yield return new WaitForEndOfFrame();
        }

        curEmission = lerpTarget;
        if (rend) {
            rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
        }
        _lerpIenu = null;
    }
}
