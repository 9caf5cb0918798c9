using UnityEngine;

/// <summary>
/// Extended UIButtonPressSwitch - allow call SetActive method.
/// </summary>
public class UIButtonPressSwitch : MonoBehaviour 
{	
	public GameObject target;
	public bool state = true;

	public void OnPress(bool isPressed)
	{
        // The target holds state while pressed and the opposite when released.
        UIUtils.SetActive(target, isPressed ? state : !state, false);
    }
}
