// Stand-in for NGUI 3 (Tasharen), locally extended (MoveRelative, CheckInited, onScrollFinished): UIScrollView,
// a clipped panel scrolled by moving the panel and shifting its clip offset the opposite way.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
        Custom,
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;

    public OnDragNotification onDragStarted;

    public OnDragNotification onDragFinished;

    public OnDragNotification onScrollFinished;

    [HideInInspector]
    public UICenterOnChild centerOnChild;

    [System.NonSerialized]
    private bool mInited;
    [System.NonSerialized]
    private Transform mTrans;
    [System.NonSerialized]
    private UIPanel mPanel;
    [System.NonSerialized]
    private Vector3 mStartPosition;
    [System.NonSerialized]
    private Vector2 mStartClipOffset;
    [System.NonSerialized]
    private bool mPressed;
    [System.NonSerialized]
    private bool mDragStarted;
    [System.NonSerialized]
    private bool mNotifying;
    [System.NonSerialized]
    private bool mMoving;
    [System.NonSerialized]
    private Vector3 mMoveLeft;
    [System.NonSerialized]
    private float mMoveTimeLeft;

    public UIPanel panel
    {
        get
        {
            CheckInited();
            return mPanel;
        }
    }

    public bool canMoveHorizontally
    {
        get
        {
            // Custom movement allows both axes in this stub, while NGUI's Custom movement allows
            // an axis only where customMovement is non-zero.
            return movement != Movement.Vertical;
        }
    }

    public bool canMoveVertically
    {
        get
        {
            return movement != Movement.Horizontal;
        }
    }

    private void Awake()
    {
        CheckInited();
    }

    public void CheckInited()
    {
        if (mInited)
        {
            return;
        }
        mInited = true;
        mTrans = transform;
        mPanel = GetComponent<UIPanel>();
        if (mPanel == null)
        {
            mPanel = gameObject.AddComponent<UIPanel>();
        }
        mStartPosition = mTrans.localPosition;
        mStartClipOffset = mPanel.clipOffset;
    }

    public void ResetPosition()
    {
        CheckInited();
        mMoving = false;
        mMoveLeft = Vector3.zero;
        // This stub restores the position and clip offset saved at initialization, while NGUI's
        // ResetPosition places the content by its contentPivot through SetDragAmount.
        mTrans.localPosition = mStartPosition;
        mPanel.clipOffset = mStartClipOffset;
    }

    public void MoveRelative(Vector3 relative)
    {
        Move(relative);
        // an inactive scroll view runs nothing, so no scroll of it ends
        if (gameObject.activeInHierarchy) NotifyScrollFinished(true);
    }

    public void MoveRelative(Vector3 relative, float time)
    {
        if (time <= 0f)
        {
            Vector3 total = relative + mMoveLeft;
            mMoving = false;
            mMoveLeft = Vector3.zero;
            mMoveTimeLeft = 0f;
            MoveRelative(total);
            return;
        }
        if (!mMoving && onDragStarted != null && !mNotifying)
        {
            onDragStarted();
        }
        mMoveLeft += relative;
        mMoveTimeLeft = time;
        mMoving = true;
    }

    public void Move(Vector3 relative)
    {
        CheckInited();
        mTrans.localPosition = mTrans.localPosition + relative;
        Vector2 co = mPanel.clipOffset;
        co.x -= relative.x;
        co.y -= relative.y;
        mPanel.clipOffset = co;
    }

    public void Press(bool pressed)
    {
        CheckInited();
        if (pressed)
        {
            mPressed = true;
            mDragStarted = false;
            mMoving = false;
            mMoveLeft = Vector3.zero;
        }
        else
        {
            bool wasDragged = mPressed && mDragStarted;
            mPressed = false;
            mDragStarted = false;
            if (wasDragged)
            {
                NotifyScrollFinished(false);
            }
        }
    }

    public void Drag(Vector2 delta)
    {
        CheckInited();
        if (!enabled)
        {
            return;
        }
        if (!mDragStarted)
        {
            mDragStarted = true;
            mPressed = true;
            if (onDragStarted != null)
            {
                onDragStarted();
            }
        }
        // The pointer delta is applied directly as a local move here, while NGUI projects the
        // pointer onto the panel plane, keeps momentum and restricts the content within the panel
        // bounds.
        Vector3 offset = new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f);
        Move(offset);
    }

    private void Update()
    {
        if (!mMoving)
        {
            return;
        }
        float delta = RealTime.deltaTime;
        if (delta >= mMoveTimeLeft)
        {
            Vector3 rest = mMoveLeft;
            mMoving = false;
            mMoveLeft = Vector3.zero;
            mMoveTimeLeft = 0f;
            Move(rest);
            NotifyScrollFinished(false);
            return;
        }
        Vector3 step = mMoveLeft * (delta / mMoveTimeLeft);
        mMoveLeft -= step;
        mMoveTimeLeft -= delta;
        Move(step);
    }

    private void NotifyScrollFinished(bool withStart)
    {
        if (mNotifying)
        {
            return;
        }
        mNotifying = true;
        try
        {
            if (withStart && onDragStarted != null)
            {
                onDragStarted();
            }
            if (onDragFinished != null)
            {
                onDragFinished();
            }
            if (centerOnChild != null && centerOnChild.enabled)
            {
                centerOnChild.Recenter();
            }
            if (onScrollFinished != null)
            {
                onScrollFinished();
            }
        }
        finally
        {
            mNotifying = false;
        }
    }
}
