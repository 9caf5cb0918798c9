/*
 * Creates one instance of the prefab as a child, at unit scale and on this object's layer. This
 * happens in Awake or on the first read of instance, whichever comes first.
 */
using UnityEngine;

public class ObjectReference : MonoBehaviour
{
    public GameObject prefab;

    private GameObject _instance;

    public GameObject instance
    {
        get
        {
            Init();
            return _instance;
        }
    }

    void Awake()
    {
        Init();
    }

    public void Init()
    {
        // An existing instance is reused; with no prefab, instance stays null.
        if (_instance != null || prefab == null)
        {
            return;
        }

        _instance = (GameObject)Instantiate(prefab);
        _instance.name = prefab.name;
        Utils.ParentTo(_instance, transform);
        _instance.transform.localScale = Vector3.one;
        _instance.layer = gameObject.layer;
    }
}
