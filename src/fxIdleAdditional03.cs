/*
 * Keeps the effect object hidden from Start. StartTestFx restarts it by switching it off and on
 * and clearing the timer and flag.
 */
using UnityEngine;

public class fxIdleAdditional03 : MonoBehaviour {
	float localTime;
	bool StartDust;

	// Use this for initialization
	void Start () {
		gameObject.SetActive(false);
		localTime = 0;
		StartDust = false;
	}
	
	public void StartTestFx()
    {
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        localTime = 0;
        StartDust = false;
    }
	
}
