using UnityEngine; //Built-in Unity API

/// <summary>
/// Helper object to track played recordings event collision, remove those objects
/// And use the appropriate clips.
/// </summary>
public class TrackedRecording : MonoBehaviour
{
    private DollhouseAPI _api;

    [SerializeField] private float emilyWaitTime = 60;

    public GameObject trackedRecording;
    private float currEmilyWaitDuration;

    private bool emitStartEvent;
    private bool found;
    private bool readyToDespawn;
    private bool forcedHide;

    // Start is called before the first frame update
    private void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;
    }

    public void PlaySound(AudioClip activationSound)
    {
        // Needs an AudioSource on this object or a child.
        GetComponentInChildren<AudioSource>().PlayOneShot(activationSound);
    }

    public void Collected()
    {
        //Remove object from event
        trackedRecording = null;
        found = true;
    }

    public void ForceHide()
    {
        trackedRecording = null;
        forcedHide = true;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!emitStartEvent)
            emitStartEvent = true;

        //Collected, increment wait off screen timer
        if (found) currEmilyWaitDuration += Time.deltaTime;

        //Don't look at the recording anymore, or wait off screen timer
        //exceeded, we can remove the recording now
        if (!readyToDespawn)
            if ((found || currEmilyWaitDuration >= emilyWaitTime) && !readyToDespawn)
            {
                // Set once, so the despawn check below runs every frame until the recording leaves
                // the player's view.
                readyToDespawn = true;
                trackedRecording = null;
            }

        // && binds before ||, so a forced hide disables the object even while the player is
        // looking at it.
        if (readyToDespawn && !Helpers.WithinFOV(_api.localPlayer.playerCam, gameObject, 1f) || forcedHide)
        {
            forcedHide = false;
            emitStartEvent = false;
            readyToDespawn = false;

            currEmilyWaitDuration = 0;
            found = false;

            // Flags and timer are cleared first so a re-enabled recording starts from a fresh
            // state.
            gameObject.SetActive(false);
        }
    }
}
