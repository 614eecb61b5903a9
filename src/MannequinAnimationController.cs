/*
 * Sets the Animator's "index" integer to a random value, giving each mannequin its own pose.
 */
using UnityEngine;

public class MannequinAnimationController : MonoBehaviour {
    Animator _animator;
	// Use this for initialization
	void Start () {
        if (_animator == null) {
            _animator = GetComponent<Animator>();
        }

        // The integer Random.Range excludes 10, so index is 0 through 9.
        _animator.SetInteger("index", UnityEngine.Random.Range(0, 10));
	}

    void Update ()
    {
    }
}
