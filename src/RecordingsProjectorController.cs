/*
 * Shows recorded images on the walls around the object's map node, using Unity projectors taken
 * from a pool of containers. Show first returns any projectors still in use to the pool. It then
 * finds the open sides from the node's connections and gives each remaining wall direction a
 * pooled projector carrying the given textures before fading them in. While shown, Update bobs
 * each projector's container with Perlin noise. Hide fades out, or resets at once if the object is
 * inactive; Reset returns the projectors to the pool and parks the object.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Collections;
using System;
using Dollhouse;
using Dollhouse.Mapgen;

public class RecordingsProjectorController : MonoBehaviour {

    DollhouseAPI _api;

	[SerializeField]
	private float animDuration = 0.5f;
    [SerializeField]
	private float shakeDist = 0.2f;
	
	[SerializeField]
	private List<Transform> projectorContainers;
	/// <summary>
	/// Projectors currently shown; their containers are out of projectorContainers until Reset or
	/// the next Show puts them back.
	/// </summary>
	private HashSet<Projector> curProjectors = new HashSet<Projector>();

	private Texture cachedBurnTex;
	
	private List<Vector3> defaultDirections = new List<Vector3> () 
	{
        Vector3.forward, Vector3.back, Vector3.left, Vector3.right
	};

	HashSet<Vector3> wallDirections = new HashSet<Vector3>();

    void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;

		foreach (Transform trans in projectorContainers) {
			Projector proj = trans.GetComponentInChildren<Projector> ();
			// Copying the material gives each projector its own instance, so color and texture
			// changes don't reach the shared asset or the other projectors.
			proj.material = new Material (proj.material);
		}

		// Starts hidden until Show activates it.
		gameObject.SetActive (false);
    }

    void Update()
    {
		foreach (Projector proj in curProjectors) {
        // Container height is shakeDist times Perlin noise, roughly 0 to 0.2 with the default; the
        // projector's world x offsets the noise so projectors don't move in step.
        proj.transform.parent.localPosition = Vector3.up * shakeDist * Mathf.PerlinNoise(Time.time*10, proj.transform.position.x);
    }
	}

    private void OnDestroy()
    {
    }

    public void Show(Texture mainTex, Texture boxTex, Texture burnTex = null) {
		cachedBurnTex = burnTex;

        gameObject.SetActive(true);
        StopAllCoroutines();
		// A fade-out stopped here never reaches Reset, so its projectors go back to the pool now.
		foreach (Projector proj in curProjectors) {
			proj.transform.parent.gameObject.SetActive (false);
			projectorContainers.Add (proj.transform.parent);
		}
		curProjectors.Clear ();
        if (_api == null)
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }
        
        HashSet<Vector3> blockedDirections = new HashSet<Vector3>();
        MapNode startingNode = _api.mapgen.GetMapNode(transform.position);
        foreach(NodeConnector connection in startingNode.connected) {
            MapNode node = connection.to;
                
            // The direction from this node to each connected node marks an open side, which gets
            // no projector.
            Vector3 worldDir = _api.mapgen.MapSpaceToWorldSpace(node.coordinates) - _api.mapgen.MapSpaceToWorldSpace(startingNode.coordinates);
            blockedDirections.Add(worldDir);
        }
        wallDirections = Helpers.OtherDirections(blockedDirections);
        foreach (Vector3 wallDir in wallDirections) {

			// Stops assigning when the pool is empty; returning here also skips the fade-in below.
			if(projectorContainers.Count == 0) {
				return;
			}
			Quaternion rot = Quaternion.LookRotation(wallDir);
			
			Transform targetContainer = projectorContainers [0];
			targetContainer.rotation = rot;
			// Random vertical offset between -1 and 1; the 1f bound selects the float overload.
			targetContainer.localPosition = Vector3.up * UnityEngine.Random.Range (-1, 1f);
			targetContainer.gameObject.SetActive (true);
			Projector projInst = targetContainer.GetComponentInChildren<Projector>();
			curProjectors.Add (projInst);
			projectorContainers.Remove (targetContainer);
			
			projInst.material.SetTexture ("_boxTex", boxTex);
			projInst.material.SetTexture ("_ShadowTex", mainTex);
			projInst.material.SetTexture ("_burnTex", burnTex);
        }
		StartCoroutine (DoFadeInAnimation ());
    }

    public void Hide() {
		if(_api == null)
		{
			_api = Singleton<DollhouseAPI>.Instance;
		}
		
		// A coroutine can't be started on an inactive object, so an inactive projector is reset at
		// once.
		if (!this.gameObject.activeSelf)
		{
			Reset ();
		}
		else {
			StartCoroutine(DoFadeOutAnimation ());
		}
	}

	IEnumerator DoFadeInAnimation() {
		if (animIenum != null) {
			StopCoroutine (animIenum);
		}
		animIenum = DoFadeInAnimation();
		float startTime = Time.time;
		while (Time.time - startTime < animDuration) {
			// curVal runs from 0 to 1 over animDuration; with 0.5 s, 0.25 s in gives 0.5 before
			// Sinerp eases it.
			float curVal = (Time.time - startTime) / animDuration;
			float curve = Mathfx.Sinerp(0, 1, curVal);

			foreach (Projector proj in curProjectors) {
				proj.material.color = new Color (1, 1, 1, curve);
			}

			yield return new WaitForEndOfFrame ();
		}
		foreach (Projector proj in curProjectors) {
			proj.material.color = new Color (1, 1, 1, 1);
		}
		animIenum = null;
	}
	IEnumerator DoFadeOutAnimation() {
		if (animIenum != null) {
			StopCoroutine (animIenum);
		}
		animIenum = DoFadeOutAnimation();
		float startTime = Time.time;
		while (Time.time - startTime < animDuration) {
			float curVal = (Time.time - startTime) / animDuration;
			float curve = Mathfx.Sinerp(1, 0, curVal);
			
			foreach (Projector proj in curProjectors) {
				proj.material.color = new Color (1, 1, 1, curve);
			}
			
			yield return new WaitForEndOfFrame ();
		}

		Reset ();
	}

	IEnumerator animIenum;
	public void Reset () {
		foreach (Projector proj in curProjectors) {

			proj.material.color = new Color (1,1,1,0);
			proj.transform.parent.gameObject.SetActive (false);
			proj.material.SetTexture ("_burnTex", null);

			cachedBurnTex = null;
		}
		animIenum = null; // end coroutine tracking
		
		gameObject.SetActive(false);
		// Parks the object far above the map while hidden.
		gameObject.transform.position = Vector3.up*3000;
		
		// Containers return to the pool only after they have been deactivated above.
		foreach (Projector proj in curProjectors) {
			projectorContainers.Add (proj.transform.parent);
		}
		curProjectors.Clear ();
	}
}
