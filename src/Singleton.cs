using UnityEngine;

/// <summary>
/// Base of a component that exists once. Instance returns the live object: the one already
/// found, else the first of its type in the scene, else a new one on a new GameObject named
/// after the type. The object is remembered until it is destroyed (Unity's null rule), then
/// looked up again.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    _instance = go.AddComponent<T>();
                }
            }
            return _instance;
        }
    }
}
