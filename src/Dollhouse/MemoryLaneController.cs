/*
 * Runs the memory lane sequence as a CutsceneController. Setup shows the character, fades out the
 * eyelids, thins the fog, prepares each epilogue painting from saved progress and locks the
 * cursor. It also starts a runner that starts the music after two seconds and then idles until
 * isDone or hasSkipped. Complete ends the sequence, whether a skip (OnSkip) or a trigger reaches
 * it: it hides the character, stops audio and the runner, and calls Done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dollhouse
{
public class MemoryLaneController : CutsceneController
{
    [Header("Memory Lane Configurations")]
    [SerializeField]
    Transform character;

    [SerializeField]
    AudioSource musicSource;

    //Epilogue painting
    [SerializeField]
    List<EpiloguePaintingController> paintings = new List<EpiloguePaintingController> ();

    public override void Setup()
    {
        base.Setup();

        OnSkip += Complete;

        if ( character != null )
            character.gameObject.SetActive( true );

        _api.UI.eyelidsController.FadeOutEyelids( 0.25f );

        RenderSettings.fogDensity = 0.0015f;
        cutSceneRunner = MemoryLaneRunner();
        StartCoroutine( cutSceneRunner );

        if ( paintings != null && paintings.Count > 0 )
        {
            foreach( EpiloguePaintingController p in paintings )
            {
                p.Setup( _api.progressData.burnedEndMovie, _api.progressData.lastVanquished );
            }
        }            

        // lock and hide the cursor
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    IEnumerator MemoryLaneRunner()
    {
        yield return new WaitForSeconds( 2f );

        if ( musicSource )
            musicSource.Play();

        while(!isDone && !hasSkipped)
        {
            yield return new WaitForEndOfFrame();
        }

        cutSceneRunner = null;
    }

    public void Complete()
    {
        // Unsubscribing first means a later skip does not run Complete a second time.
        OnSkip -= Complete;

        Debug.Log("Completed memory lane cutscenes!");

        if ( character != null )
            character.gameObject.SetActive( false );

        _api.subtitles.StopAllAudio();

        StopCoroutine( cutSceneRunner );
        cutSceneRunner = null;

        hasSkipped = true;

        if ( musicSource )
            musicSource.Stop();

        Done();
    }
}
}
