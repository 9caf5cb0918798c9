/*
 * Unparents itself each frame while ActionAtack is false, keeping its world pose, and moves along
 * local Z by the target distance.
 */
using UnityEngine;
using System.Collections.Generic;


public class fxScarabAtack01 : MonoBehaviour,IFXUseTargetDirection
{
    [SerializeField]
    List<GameObject> ObjectsForAtach;
    bool ActionAtack;

    void Update()
    {
        if (!ActionAtack)
        {
            gameObject.transform.SetParent(null, true);
        }

    }

    #region IFXUseTargetDirection implementation

    public void SetTargetDirection(Vector3 targetDirection)
    {
		// Adds to the current offset, so repeated calls accumulate.
		transform.localPosition += new Vector3(0, 0, targetDirection.magnitude);
    }

    #endregion



}
