/*
 * Destroys its own object when a collider tagged Player enters, provided a GUIController was found
 * at Start.
 */
using UnityEngine;

public class MovieEditorTrigger : MonoBehaviour
{
  private GUIController targetController;

  private void Start ()
  {
    targetController = FindObjectOfType<GUIController>();
  }

  private void OnTriggerEnter(Collider other)
  {
    if (targetController != null)
    {
      if (other.tag == "Player")
      {
        Destroy(gameObject);
      }
    }
  }
}
