/*
 * Waits delay seconds after each enable, then activates every listed object once and disables
 * itself.
 */
using UnityEngine;

public class ActivateWithDelay : MonoBehaviour {

    public GameObject[] objects;
    public float delay;

    float _timer;
	void OnEnable() {
        _timer = 0;
	}

    void Update()
    {
        _timer += Time.deltaTime;
        if (_timer > delay)
        {
            foreach(var obj in objects)
                obj.SetActive(true);
            // Stops Update; re-enabling restarts the timer.
            this.enabled = false;
        }
    }
}
