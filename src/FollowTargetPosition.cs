/*
 * Copies a target's position every LateUpdate, keeping its own height when ignoreHeight is set,
 * and turns itself off at Awake if no target was assigned.
 */
using UnityEngine;

public class FollowTargetPosition : MonoBehaviour
{
    public Transform target;
    public bool ignoreHeight = true;

    void Awake()
    {
        if (target == null)
            enabled = false;
    }
    
	void LateUpdate()
	{
        var pos = target.position;
        if (ignoreHeight)
            pos.y = transform.position.y;
        
		transform.position = pos;
	}
}
