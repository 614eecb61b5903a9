/*
 * Each time the state is entered, sets a random Speed between 0.8 and 1.2 and sets pick to 0 or 1.
 */
using UnityEngine;

public class IntroWalkerBehavior : StateMachineBehaviour
{

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat("Speed", Random.Range(0.8f, 1.2f));
        animator.SetInteger("pick", Random.Range(0, 2));
    }

}
