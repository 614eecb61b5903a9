using UnityEngine;

/// <summary>
/// Base for interactable objects. Interact does nothing unless overridden.
/// </summary>
public class OpenableController : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Called with the interacting player's entity.
    /// </summary>
    public virtual void Interact(BoltEntity player)
    {

    }
}
