/*
 * Hides the explosion at Start. StartTestFx replays it by deactivating and then reactivating the
 * object.
 */
using UnityEngine;

public class fxNecronExplosion : MonoBehaviour {

	// Use this for initialization
	void Start () {
		gameObject.SetActive(false);
	}
	
	public void StartTestFx()
    {
      
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        
    }
	
}
