using UnityEngine;

//Used to destroy effects after a duration
public class TimedDestoryController : MonoBehaviour
{
    [SerializeField]
    private float duration;
    /// <summary>
    /// A coroutine Start destroys the object duration seconds after it first becomes active.
    /// </summary>
    private System.Collections.IEnumerator Start() {
        yield return new WaitForSeconds(duration);
        Destroy(gameObject);
    }
}
