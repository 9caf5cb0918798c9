/*
 * Spawns the prefab inactive in Awake, then after delay seconds moves it to this object's current
 * position, activates it and disables itself.
 */
using UnityEngine;

public class CreateObjectWithDelay : MonoBehaviour {

    public GameObject prefab;
    public float delay;

    GameObject _instance;

	void Awake () {
        _instance = (GameObject)Instantiate(prefab, transform.position, transform.rotation);
        _instance.SetActive(false);
	}

    float _timer;
    void Update()
    {
        // If the instance was destroyed before activation, the component just stops.
        if (_instance == null)
        {
            this.enabled = false;
            return;
        }
        _timer += Time.deltaTime;
        if (_timer > delay)
        {
            _instance.transform.position = transform.position;
            _instance.SetActive(true);
            _instance = null;
            _timer = 0;
            this.enabled = false;
        }
    }
}
