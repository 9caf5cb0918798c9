/*
 * Widens the camera's Awake-time viewport by the screen-width share beyond a centred 4:3 area,
 * once, then again on each resize.
 */
using UnityEngine;

public class ViewportRectAnchor : MonoBehaviour
{
	public enum Side
	{
		Center
	}

	public Side side;
	Rect _initialRect;

	void Awake()
	{
		if (camera != null)
		{
			_initialRect = camera.rect;
		}
		UICamera.onScreenResize += ScreenSizeChanged;
	}

	void OnDestroy()
	{
		UICamera.onScreenResize -= ScreenSizeChanged;
	}

	void ScreenSizeChanged()
	{
		Update();
	}

	void Update()
	{
		if (camera == null)
		{
			return;
		}

		// E.g. 1920x1080: 4:3 width 1440, half the surplus is 240, and 240/1920 widens the rect by
		// 0.125.
		float extraHeigtPx = Mathf.Ceil(Screen.height / 3f * 4f);
		float extraWidthPx = (Screen.width - extraHeigtPx) * 0.5f;
		Rect rect = _initialRect;

		extraWidthPx = Mathf.Clamp01(extraWidthPx / Screen.width);
		
		rect.width = rect.width + extraWidthPx;
		camera.rect = rect;

		// Resizes call Update directly, so it runs again after being disabled.
		enabled = false;
	}
}
