/*
 * On start, gives the assigned or same-object Animator a random playback speed between minSpeed
 * and maxSpeed.
 */
using UnityEngine;

public class RandomCharacterAnimationSpeed : MonoBehaviour
{
	public Animator targetAnimator;

	public float minSpeed = 0.3f;
	public float maxSpeed = 1.3f;

	void Start()
	{
		if (targetAnimator == null)
			targetAnimator = GetComponent<Animator>();

		if (targetAnimator != null)
			targetAnimator.speed = Random.Range(minSpeed, maxSpeed);
	}

}
