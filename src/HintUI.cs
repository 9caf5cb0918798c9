/*
 * Hint bubble with a header, body text, an optional corner arrow and a window that can be placed
 * over another widget and sized to it. Positioning copies the target's world position and size,
 * then AddOffset shifts the window in local space. Each resize restarts the text fade-in tween.
 */
using UnityEngine;

public class HintUI : MonoBehaviour
{
	public enum Arrow
	{
		None = 0,
		LeftUp = 1,
		LeftDown = 2,
		RightUp = 3,
		RightDown = 4,
	}
	
	public UILabel header;
	public UILabel text;
	public UIWidget window;
	public Collider closeCollider;
	public UIWidget arrowLeftUp;
	public UIWidget arrowLeftDown;
	public UIWidget arrowRightUp;
	public UIWidget arrowRightDown;

	private void Awake()
	{
		// SetArrowVisible hides all four arrows on every call, so all four arrow widgets must be
		// assigned.
		SetArrowVisible(Arrow.LeftUp, false);
		SetArrowVisible(Arrow.LeftDown, false);
		SetArrowVisible(Arrow.RightUp, false);
		SetArrowVisible(Arrow.RightDown, false);
	}

	public void SetHeaderAndText(string headerStr, string textStr)
	{
		LocalizationUtils.SetLabelText(header, headerStr);
		LocalizationUtils.SetLabelText(text, textStr);
	}
	
	public void SetPositionAndSize(UIWidget widget)
	{
		if (widget == null || window == null)
		{
			return;
		}

		window.transform.position = widget.transform.position;

		// The size is truncated to whole pixels.
		StartAnimateSize((int)widget.localSize.x, (int)widget.localSize.y);
	}
	
	public void AddOffset(Vector2 offset)
	{
		if (window == null)
		{
			return;
		}

		Vector3 pos = window.transform.localPosition;
		pos.x += offset.x;
		pos.y += offset.y;
		window.transform.localPosition = pos;
	}
	
	public void SetEnabled(bool val)
	{
		NGUITools.MarkParentAsChanged(gameObject);
		gameObject.SetActive(val);

		if (val == true)
		{
			// Anchors are updated immediately so the hint sits in the right place in the frame it
			// appears.
			UIAnchor[] components = GetComponentsInChildren<UIAnchor>();
			if (components != null)
			{
				foreach (UIAnchor component in components)
				{
					component.SendMessage("Update");
				}
			}
		}
		else
		{
			// Disabling also hides the close collider, which enabling leaves untouched.
			closeCollider.gameObject.SetActive(false);
		}
	}

	public void StartAnimateAlpha()
	{
		if (text == null)
		{
			return;
		}

		StartAnimateTextAlpha();
	}
	
	public bool IsEnabled()
	{
		return gameObject.activeSelf;
	}
	
	public void SetArrowVisible(Arrow arrow, bool visible)
	{
		// At most one arrow stays visible; Arrow.None or visible false leaves all of them hidden.
		arrowLeftUp.gameObject.SetActive(false);
		arrowLeftDown.gameObject.SetActive(false);
		arrowRightUp.gameObject.SetActive(false);
		arrowRightDown.gameObject.SetActive(false);

		UIWidget widget = null;
		switch (arrow)
		{
			case Arrow.LeftUp:    widget = arrowLeftUp;   break;
			case Arrow.LeftDown:  widget = arrowLeftDown; break;
			case Arrow.RightUp:   widget = arrowRightUp;  break;
			case Arrow.RightDown: widget = arrowRightDown;break;
		}
		
		if (widget != null)
		{
			widget.gameObject.SetActive(visible);
		}
	}
	
	private void StartAnimateSize(int width, int height)
	{
		window.width = width;
		window.height = height;

		StartAnimateTextAlpha();
	}
	
	private void StartAnimateTextAlpha()
	{
		TweenAlpha animation = text.GetComponent<TweenAlpha>();
		if (animation == null)
		{
			return;
		}

		// The tween restarts from its start value each time; text without a TweenAlpha is left
		// unchanged.
		animation.ResetToBeginning();
		animation.enabled = true;
	}

	public void OnHide()
	{
		gameObject.SetActive(false);
	}
}
