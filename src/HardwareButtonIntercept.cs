using UnityEngine;

/// <summary>
/// Listens for hardware button events, such as the Back or Menu button on a phone and then sends
/// a message to a script function as if it's from UIButtonMessage.
/// </summary>

public class HardwareButtonIntercept : MonoBehaviour
{
	/// <summary>
	/// Event target that will be notified of button click.
	/// </summary>

	public GameObject target;

	/// <summary>
	/// Which function to call on the remote target.
	/// </summary>

	public string functionName;

	public enum Button
	{
		Back,
		Menu,
	}
	public Button button = Button.Back;

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && button == Button.Back)
		{
			Send();
			// Resetting the input state stops other scripts that poll later in this frame from
			// seeing the same key press.
			Input.ResetInputAxes();
		}

		if (Input.GetKeyDown(KeyCode.Menu) && button == Button.Menu)
		{
			Send();
			Input.ResetInputAxes();
		}
	}

	void Send ()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		// Without a target, the message goes to this object; the sender object is passed as the
		// argument.
		if (target == null) target = this.gameObject;
		target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
