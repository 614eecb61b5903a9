/*
 * Handles the master key in a level. On each level load it hides itself and unlocks the exit locks
 * if saved progress already holds the key, and otherwise shows itself. Interacting hides the key
 * and shows a message chosen by level type. It records the key in progress once, and, only for the
 * player entity this machine controls, unlocks the exit locks, plays the pickup sound and grants
 * experience. Focus and Unfocus fade the glow of all child meshes, with one fade coroutine at a
 * time.
 */
using UnityEngine;
using System.Collections;

namespace Dollhouse {
public class MasterKeyController : MonoBehaviour {
	private DollhouseAPI _api;

    [SerializeField]
    private AudioClip pickupSFX;
	[SerializeField]
	[Range(0, 1)] private float maxGlowVal = 0.5f;
	[SerializeField]
	[Range(0, 1)] private float minGlowVal = 0.5f;
	[SerializeField]
	private Color glowCol = Color.white;
	private bool isPulsing;
	private float curEmission;
	private IEnumerator _lerpIenu;

	private void Start() {
        if (_api == null)
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }
        // Setup runs on each level-load event; OnDestroy removes the handler so the API does not
        // call into a destroyed key.
        _api.LevelLoadProcessEvent += Setup;
	}

    private void Setup()
    {
        // Any exception is logged here instead of leaving the level-load event handler.
        try
        {
            //if key is already picked up, don't recreate! 
            if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey))
            {
                gameObject.SetActive(false);
                _api.doorsManager.exitLocks.PickedUpMasterKey();
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        catch (System.Exception e)
        {
            Debug.LogError("Could not execute Master Key Setup with exception: " + e);
        }
    }

    void OnDestroy()
    {
        if (_api)
        {
            _api.LevelLoadProcessEvent -= Setup;
        }
    }

	public void Interact(BoltEntity playerEntity) {
        gameObject.SetActive(false);
        if (_api.mapgen.isFinalLevel)
        {
            _api.UI.hudDisplay.ShowMessageHintOntimer("escapeKeyPicked",5);
            _api.subtitles.PlayTargetAudio("EM_runbeforerosestarts");
        }
        else if (_api.mapgen.isTutorial)
        {
            _api.tutorialManager.PlayTutorialSequence("masterKey");
        }
        else
	    {
		    _api.UI.hudDisplay.ShowTargetObjective("headbacktodressing");
	    }
        
	    // Checking the flag first means progress is saved and the swarm manager notified only on
	    // the first pickup.
	    if(!_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey))
	    {
		    _api.gameManager.SaveProgress(CompletedLevelSectionsType.HaveMasterKey);
		    _api.swarmManager.PleaseStandByAfterExitRoom();		//don't want her tutorial messing with the exit room
	    }
        //give exp
        if (playerEntity.hasControl)
        {
       	    // Only the machine controlling the player entity unlocks the exit locks, plays the
       	    // sound and gains experience; the saved flag above is written for any entity.
       	    _api.UI.hudDisplay.HideMessageHintLine();
			_api.doorsManager.exitLocks.PickedUpMasterKey();
			_api.interactionController.PlayTargetClip(pickupSFX);
			_api.statsManager.AddToExp( 250 );
        }
	}

	public void Focus() {
        if (_api.mapgen.isFinalLevel)
        {
            _api.UI.hudDisplay.ShowMessageHint("escapeKeyFocus");
        }
        else
        {
            _api.UI.hudDisplay.ShowMessageHint("masterKeyFocus");
        }

		// Stopping the running fade before starting a new one keeps a single coroutine writing
		// curEmission.
		if(_lerpIenu != null) {	StopCoroutine(_lerpIenu); }
		_lerpIenu = LerpMeshEmission(maxGlowVal);
		StartCoroutine(_lerpIenu);
	}

	public void Unfocus() {
		_api.UI.hudDisplay.HideMessageHintLine();

		if(_lerpIenu != null) {	StopCoroutine(_lerpIenu); }
		_lerpIenu = LerpMeshEmission(minGlowVal);
		StartCoroutine(_lerpIenu);
	}

	/// <summary>
	/// Each frame moves curEmission toward the target by a factor of deltaTime*5, about 8% of the
	/// gap at 60 frames per second, until within 0.01, then snaps to it. With both inspector
	/// defaults at 0.5 the glow only changes if those values are edited.
	/// </summary>
	private IEnumerator LerpMeshEmission(float lerpTarget)
	{
		MeshRenderer[] meshRenderers =  GetComponentsInChildren<MeshRenderer>();
		// A property block sets emission per renderer without changing the shared material;
		// reading the current block first keeps its other overrides.
		MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
        {
			curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);
			foreach (MeshRenderer mR in meshRenderers)
			{
                mR.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
				mR.SetPropertyBlock(_propBlock);
			}
			yield return new WaitForEndOfFrame();
        }

		curEmission = lerpTarget;
		foreach (MeshRenderer mR in meshRenderers)
		{
			mR.GetPropertyBlock(_propBlock);
			_propBlock.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
			mR.SetPropertyBlock(_propBlock);
		}
        // Clearing the handle marks that no fade is running.
        _lerpIenu = null;
	}
}
}
