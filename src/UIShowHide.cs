using UnityEngine;

/// <summary>
/// The simpliest script to show/hide objects.
/// </summary>
[AddComponentMenu("NGUI/Extension/UI Show Hide")]
public class UIShowHide : MonoBehaviour {
    public bool isActivated;	

    public void SetShow(bool isShow)
    {
        isActivated = isShow;
        // Notifies all components on this object, and it is fine if none handles OnActivate.
        SendMessage("OnActivate", isShow, SendMessageOptions.DontRequireReceiver);
    }
}
