using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Drag Scroll View Card")]
public class UIDragScrollCard : MonoBehaviour 
{
	public UICardScroll scrollView;	// Reference to the scroll panel to work with

	Transform mTrans;
	UICardScroll mScroll;
	bool mAutoFind = false;

	void OnEnable ()
	{
		mTrans = transform;
		if (mAutoFind || mScroll == null) FindScrollView();
	}

	void FindScrollView ()
	{
		// First try to find a scroll view on self or its parents
		UICardScroll view = NGUITools.FindInParents<UICardScroll>(mTrans);

		// With no assigned view, the nearest parent view is used and searched again after each
		// release, so reparenting under another view is picked up.
		if (scrollView == null)
		{
			// No scroll view found -- try to find one on the parent panel
			scrollView = view;
			mAutoFind = true;
		}
		else if (scrollView == view)
		{
			// If this is the initial scroll view, inability to find another one means that we shouldn't worry about it
			mAutoFind = true;
		}
		mScroll = scrollView;
	}

	void Start () { FindScrollView(); }

	void OnPress (bool pressed)
	{
		// Find the scroll view on press in case we don't know it already
		if (mAutoFind && mScroll != scrollView)
		{
			mScroll = scrollView;
			mAutoFind = false;
		}

		// Deliver the press message
		if (scrollView && enabled && NGUITools.GetActive(gameObject))
		{
			scrollView.Press(pressed);

			// The view is searched again only after release, so the press and its release reach
			// the same view.
			if (!pressed && mAutoFind)
			{
				scrollView = NGUITools.FindInParents<UICardScroll>(mTrans);
				mScroll = scrollView;
			}
		}
	}

    void OnDrag (Vector2 delta)
	{
		if ((scrollView != null) && NGUITools.GetActive(this)) scrollView.Drag();
	}
}
