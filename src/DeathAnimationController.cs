/*
 * Sets DeathID to 0 or 1 at random, about evenly, each time this animator state is entered.
 */
using UnityEngine;

public class DeathAnimationController : StateMachineBehaviour {

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        float deathID = Random.Range(0f, 1f) > 0.5 ? 0 : 1;
        animator.SetFloat("DeathID", deathID);
    }
}
