/*
 * Holds one blocker in a static field; IsExists reports whether one is registered and has not been
 * destroyed.
 */
using UnityEngine;

public class ScreenBlocker : MonoBehaviour
{
	private static ScreenBlocker _instance = null;

	public static void SetInstance(ScreenBlocker instance)
	{
		_instance = instance;
	}

	public void OnDestroy()
	{
		_instance = null;
	}

	public static bool IsExists()
	{
		return _instance != null;
	}
}
