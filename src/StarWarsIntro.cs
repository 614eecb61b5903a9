using UnityEngine;

public class StarWarsIntro : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Scrolls along its own up axis at 1.5 units per second, without end.
        transform.position += transform.up * Time.deltaTime * 1.5f;
    }
}
