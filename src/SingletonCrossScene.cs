/*
 * Gives one shared component of type T, found in the scene or created on first use, and keeps its
 * GameObject across scene loads.
 */
using UnityEngine;

public class SingletonCrossScene<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType(typeof(T)) as T;
            if (_instance == null)
            {
                _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            DontDestroyOnLoad(_instance.gameObject);
        }
        return _instance;
    }

    public static bool IsExists()
    {
        // Searches the scene without creating anything, so it also reports an instance not yet
        // fetched.
        return _instance != null || FindObjectOfType(typeof(T)) != null;
    }
}
