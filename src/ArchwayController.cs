/*
 * Sets up an archway once, as an obstacle or as an open passage, by toggling a fixed target object
 * and pruning a list of alternative objects. When it is an obstacle, one option picked at random
 * is kept and shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArchwayController : MonoBehaviour
{
    [SerializeField]
    private Transform staticTarget;

    [SerializeField]
    private List<Transform> options = new List<Transform>();

    public void Setup(bool isObstacle)
    {
        // With no options the call returns at once, and the static target keeps whatever active
        // state it had.
        if (options.Count == 0)
        {
            return;
        }

        if (isObstacle)
        {
            if (staticTarget != null)
            {
                staticTarget.gameObject.SetActive(false);
            }

            // The integer Random.Range excludes its upper bound, so 3 options give 0, 1 or 2.
            var rand = Random.Range(0, options.Count);

            foreach(var option in options)
            {
                if (option != options[rand])
                {
                    Destroy(option.gameObject);
                }
                else
                {
                    option.gameObject.SetActive(true);
                }
            }
        } else
        {
            if (staticTarget != null)
            {
                staticTarget.gameObject.SetActive(true);
            }

            foreach (var option in options)
            {
                Destroy(option.gameObject);
            }
        }
    }
}
