using UnityEngine;

public class SingletonOneScene<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance()
    {
        // a destroyed object compares equal to null, so a new scene is searched again
        if (_instance == null)
        {
            _instance = FindObjectOfType(typeof(T)) as T;
        }
        return _instance;
    }

    public static bool IsExists()
    {
        return Instance() != null;
    }
}
