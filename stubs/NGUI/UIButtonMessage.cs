// Stand-in for NGUI 3 (Tasharen): UIButtonMessage, sends functionName to target (or to its own
// object) when its object is clicked.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    /// <summary>
    /// Clicks only; NGUI also offers other triggers.
    /// </summary>
    private void OnClick()
    {
        if (enabled)
        {
            Send();
        }
    }

    private void Send()
    {
        if (string.IsNullOrEmpty(functionName))
        {
            return;
        }
        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
