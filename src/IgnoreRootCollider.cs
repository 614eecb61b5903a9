/*
 * At Start, disables collisions between this object's collider and the assigned target collider.
 */
using UnityEngine;

public class IgnoreRootCollider : MonoBehaviour
{
    [SerializeField]
    private Collider target;

    void Start()
    {
        Physics.IgnoreCollision(GetComponent<Collider>(), target);
    }

    void Update()
    {

    }
}
