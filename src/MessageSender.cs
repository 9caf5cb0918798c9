/*
 * Calls the named method on the target through Unity's SendMessage; a null target or an empty name
 * is ignored, and a target with no receiver raises no error.
 */
using UnityEngine;

public class MessageSender : MonoBehaviour
{
    public GameObject target;

    public void SendMessageToTarget(string message)
    {
        if (target != null && !string.IsNullOrEmpty(message))
        {
            target.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
