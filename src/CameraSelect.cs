/*
 * Switches between the main and UI cameras and a free fly camera on Tab or joystick button 7, and
 * sets the fly camera's FreeCamera active flag along with it. F11 or joystick button 6 toggles a
 * static fullscreen flag, but only while the fly camera is active.
 */
using UnityEngine;

public class CameraSelect : MonoBehaviour
{
	[Tooltip("Основная камера")]
	public Camera mainCamera;
	[Tooltip("Свободная камера")]
	public Camera flyCamera;
	[Tooltip("Камера пользовательского интерфейса")]
	public Camera cameraUI;

	private bool revert;
	/// <summary>
	/// Static, so the flag is shared by every CameraSelect instance.
	/// </summary>
	private static bool fullMod;
	private static int tabHeight = 22;

	#region Unity Functions
	// Use this for initialization
	void Start ()
	{

		revert = false;
		flyCamera.enabled = false;

	}

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.JoystickButton7) )
		{
			// A revert value of true means the fly camera is the active view.
			revert = !revert;
			ExchangeCamera();
		}
		if (Input.GetKeyDown(KeyCode.F11) || Input.GetKeyDown(KeyCode.JoystickButton6))
		{
			if (revert)
			{
				if (fullMod)
				{
					CloseGameWindow();
				}	
				else
				{
					FullScreenGameWindow();
				}

			}

		}
	}
	#endregion

	void ExchangeCamera()
	{
		if (mainCamera!=null)
		{
			mainCamera.enabled = !revert;
		}
		if (cameraUI != null)
		{
			cameraUI.enabled = !revert;
		}
		if (flyCamera!=null)
		{
			flyCamera.enabled = revert;
		}
		
		FreeCamera mouseLook = flyCamera.GetComponent(typeof(FreeCamera)) as FreeCamera;
		if (mouseLook != null)
		{
			mouseLook.active = revert;
		}
	}

	static void FullScreenGameWindow()
	{
		fullMod=true;
	}

	static void CloseGameWindow()
	{
		fullMod=false;
	}
    
}
