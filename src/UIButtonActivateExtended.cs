using UnityEngine;

/// <summary>
/// Extended UIButtonActivate - allow call SetActive method.
/// </summary>
[AddComponentMenu("NGUI/Extension/Button Activate Extended")]
public class UIButtonActivateExtended : MonoBehaviour 
{	
	public GameObject target;
	public bool state = true;

	void OnClick ()
	{
	    // Each click sets the target to state. It does not toggle.
	    if (target != null)
		{
            UIUtils.SetActive(target, state, false);
		}
	}
}
