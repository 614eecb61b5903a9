/*
 * Launches a randomised burst of prefabs from one point, one at a time. Start registers this
 * spawner with the game manager and converts forceRadius from degrees to radians for use as the
 * half-angle of a cone. StartSpawning builds a list holding a random number of copies of each
 * configured prefab, shuffles it, and spawns the entries with a pause after each. Every spawned
 * item gets a velocity change in a random direction inside a cone around dir. Prefabs with a
 * BoltEntity are created through BoltNetwork while it is running; all others are instantiated
 * locally.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class TreasureSpawner : MonoBehaviour
{
    private DollhouseAPI _api;

    [SerializeField]
    private float initialPause = 1f;

    [SerializeField]
    private float spawnPause = 3f;

    [SerializeField]
    private float forceRadius;
    /// <summary>
    /// Cone half-angle in radians, set in Start.
    /// </summary>
    private float _forceRadius;

    [SerializeField]
    private float forceAmt = 1f;

    [SerializeField]
    private TreasureSpawnerData[] randomPrefabList;

    IEnumerator spawningIEnu;

    private void Start()
    {
        if (_api == null) _api = DollhouseAPI.Instance;

        _api.gameManager.treasureSpawner = this;

        if (spawningIEnu != null)
        {
            StopCoroutine(spawningIEnu);
            spawningIEnu = null;
        }

        _forceRadius = forceRadius * Mathf.Deg2Rad;
    }

    private IEnumerator _Test()
    {
        yield return new WaitForSeconds(30);

        StartSpawning(Vector3.zero, Vector3.up);
    }

    public void StartSpawning(Vector3 pos)
    {
        StartSpawning(pos, Vector3.zero);
    }

    public void StartSpawning(Vector3 pos, Vector3 dir)
    {
        // A new call discards any burst still in progress; items already spawned stay.
        if (spawningIEnu != null) StopCoroutine(spawningIEnu);

        spawningIEnu = _StartSpawning(pos, dir);
        StartCoroutine(spawningIEnu);
    }

    private IEnumerator _StartSpawning(Vector3 pos, Vector3 dir)
    {
        List<GameObject> objectsToSpawn = new List<GameObject>();
        foreach (TreasureSpawnerData item in randomPrefabList)
        {
            // The integer Random.Range excludes its maximum, so a range of (1, 4) gives 1 to 3
            // copies, and equal bounds give exactly that many.
            int tempSpawnAmt = Random.Range(item.range.x, item.range.y);
            for (int i = 0; i < tempSpawnAmt; i++)
            {
                objectsToSpawn.Add(item.item);
            }
        }

        // Performs as many random pair swaps as there are items, which mixes the prefab order.
        for (int i = 0; i < objectsToSpawn.Count; i++)
        {
            int a = Random.Range(0, objectsToSpawn.Count);
            int b = Random.Range(0, objectsToSpawn.Count);
            GameObject holder = objectsToSpawn[a];
            objectsToSpawn[a] = objectsToSpawn[b];
            objectsToSpawn[b] = holder;
        }

        // Rotates the cone axis from +Z onto dir, so the sampled directions centre on dir.
        Quaternion qua = Quaternion.FromToRotation(Vector3.forward, dir);
        Vector3 ranDir = Vector3.zero;
        Vector3 newDir = Vector3.zero;
        float z = 0f;
        float t = 0f;

        for (int i = 0; i < objectsToSpawn.Count; i++)
        {
            GameObject targetPrefab = objectsToSpawn[i];
            GameObject temp;
            if (targetPrefab.GetComponent<BoltEntity>() != null && BoltNetwork.IsRunning)
            {
                temp = BoltNetwork.Instantiate(targetPrefab).gameObject;
            }
            else
            {
                temp = Instantiate(targetPrefab);
            }
            // Picks the cosine of the angle from the axis between cos(radius) and 1, then a random
            // angle around the axis. For example, a forceRadius of 30° gives z in [0.866, 1],
            // which keeps directions within 30° of the axis.
            z = Random.Range(Mathf.Cos(_forceRadius), 1);
            t = Random.Range(0, 2 * Mathf.PI);
            ranDir.x = Mathf.Sqrt(1 - z * z) * Mathf.Cos(t);
            ranDir.y = Mathf.Sqrt(1 - z * z) * Mathf.Sin(t);
            ranDir.z = z;

            newDir = qua * ranDir;

            temp.transform.position = pos;
            // Each spawned prefab needs a Rigidbody. VelocityChange ignores mass, so every item
            // leaves at speed forceAmt.
            temp.GetComponent<Rigidbody>().AddForce(forceAmt * newDir.normalized, ForceMode.VelocityChange);

            // The pause also follows the last item before the handle is cleared.
            yield return new WaitForSeconds(spawnPause);
        }

        spawningIEnu = null;
    }
}
