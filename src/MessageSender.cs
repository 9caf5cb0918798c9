using UnityEngine;

/// <summary>
/// Passes the animation events of an effect on to the object that spawned it.
/// </summary>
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
