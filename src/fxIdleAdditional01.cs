/*
 * Detaches its object from its parent once, after timeTodetach seconds, keeping the world pose so
 * the effect stops following the parent.
 */
using UnityEngine;

public class fxIdleAdditional01 : MonoBehaviour
{
    bool stopAlign;
    float localTime;

    [SerializeField]
    float timeTodetach = 1;
	
	// Update is called once per frame
	void Update ()
    {
        localTime += Time.deltaTime;
        if (localTime > timeTodetach && !stopAlign)
        {
           
            stopAlign = true;
            gameObject.transform.SetParent(null,true );
        }
	}
}
