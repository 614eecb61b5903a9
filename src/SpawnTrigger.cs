/*
 * On the first matching entry, instantiates the prefab as a child of spawnLocation with zero local
 * position and rotation and unit scale, then after spawnDuration seconds destroys this object and
 * spawnLocation's object.
 */
using System.Collections;
using UnityEngine;

public class SpawnTrigger : MonoBehaviour
{

    public GameObject targetPrefab;
    public Transform spawnLocation;
    GameObject spawnedObject;
    public string targetTag = "Player";

    public float spawnDuration = 5.0f;
    
    private bool waiting = true;

    private void OnTriggerEnter(Collider target)
    {
        if (target.tag == targetTag && waiting && targetPrefab != null && spawnLocation != null)
        {            
            spawnedObject = Instantiate(targetPrefab);
            spawnedObject.transform.SetParent(spawnLocation);
            spawnedObject.transform.localEulerAngles = Vector3.zero;
            spawnedObject.transform.localPosition = Vector3.zero;
            spawnedObject.transform.localScale = Vector3.one;
            waiting = false;
            StartCoroutine(_DestroyChecker());
        }
    }
    IEnumerator _DestroyChecker()
    {
        yield return new WaitForSeconds(spawnDuration);
        Destroy(this.gameObject);
        // The spawned instance is a child of spawnLocation, so destroying that object removes the
        // instance too.
        Destroy(spawnLocation.gameObject);
    }

}
