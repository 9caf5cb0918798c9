// Stand-in for NGUI 3 (Tasharen), locally extended: UICamera, the UI event system. No pointer: a touch calls
// Notify(go, "OnClick" | ...); local additions: fixedInputHandler, lastObjectThatReceivedMessage.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ClickNotification
    {
        None,
        Always,
        BasedOnDelta,
    }

    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 lastPos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public Camera pressedCam;
        public GameObject last;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
        public ClickNotification clickNotification = ClickNotification.Always;
        public bool touchBegan = true;
        public bool pressStarted;
        public bool dragStarted;
    }

    public delegate void OnScreenResize();

    public static OnScreenResize onScreenResize;

    public static Camera currentCamera;

    public static MouseOrTouch currentTouch;

    public static int currentTouchID = -100;

    public static RaycastHit lastHit;

    public static bool isDragging = false;

    public static GameObject genericEventHandler;

    public static GameObject fixedInputHandler;

    public static UICamera current;

    private static GameObject mLastObjectThatReceivedMessage;
    private static readonly MouseOrTouch mTouch = new MouseOrTouch();
    private static bool mNotifying = false;
    private static int mScreenWidth = -1;
    private static int mScreenHeight = -1;

    public static GameObject lastObjectThatReceivedMessage
    {
        get
        {
            return mLastObjectThatReceivedMessage;
        }
    }

    private void Awake()
    {
        if (GetComponent<Camera>() == null)
        {
            gameObject.AddComponent<Camera>();
        }
        if (current == null)
        {
            current = this;
        }
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }

    /// <summary>
    /// NGUI's UICamera also reads mouse, touch and keyboard input in its Update; this stub's Update
    /// only watches the screen size, records it on the first frame and calls onScreenResize when it
    /// later changes.
    /// </summary>
    private void Update()
    {
        int w = Screen.width;
        int h = Screen.height;
        if (mScreenWidth < 0)
        {
            mScreenWidth = w;
            mScreenHeight = h;
            return;
        }
        if (w != mScreenWidth || h != mScreenHeight)
        {
            mScreenWidth = w;
            mScreenHeight = h;
            if (onScreenResize != null)
            {
                onScreenResize();
            }
        }
    }

    /// <summary>
    /// NGUI's Notify only sends funcName to go and to genericEventHandler. When no touch is
    /// current, this stub also fills one shared touch from the event name before sending, then
    /// restores currentTouch and currentTouchID afterwards, so a handler that reads currentTouch
    /// sees the press, drag or click. A call made while another message is being sent is dropped.
    /// </summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (mNotifying)
        {
            return;
        }
        mNotifying = true;

        MouseOrTouch touchBefore = currentTouch;
        int idBefore = currentTouchID;
        bool draggingBefore = isDragging;
        bool ownTouch = currentTouch == null;

        try
        {
            if (ownTouch)
            {
                currentTouch = mTouch;
                currentTouchID = -1;
                BeginTouchEvent(go, funcName, obj);
            }
            if (currentCamera == null)
            {
                currentCamera = FindEventCamera();
            }

            GameObject receiver = fixedInputHandler != null ? fixedInputHandler : go;
            mLastObjectThatReceivedMessage = receiver;
            if (NGUITools.GetActive(receiver))
            {
                receiver.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
                if (genericEventHandler != null && genericEventHandler != receiver)
                {
                    genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
                }
            }

            if (ownTouch)
            {
                EndTouchEvent(funcName, obj, draggingBefore);
            }
        }
        finally
        {
            if (ownTouch)
            {
                currentTouch = touchBefore;
                currentTouchID = idBefore;
            }
            mNotifying = false;
        }
    }

    private static void BeginTouchEvent(GameObject go, string funcName, object obj)
    {
        switch (funcName)
        {
            case "OnPress":
                if (obj is bool && (bool)obj)
                {
                    mTouch.pressed = go;
                    mTouch.current = go;
                    mTouch.dragged = null;
                    mTouch.delta = Vector2.zero;
                    mTouch.totalDelta = Vector2.zero;
                    mTouch.lastPos = mTouch.pos;
                    mTouch.pressStarted = true;
                    mTouch.dragStarted = false;
                    mTouch.touchBegan = true;
                    mTouch.clickNotification = ClickNotification.Always;
                    mTouch.pressedCam = currentCamera;
                }
                break;
            case "OnDrag":
                Vector2 d = obj is Vector2 ? (Vector2)obj : Vector2.zero;
                mTouch.lastPos = mTouch.pos;
                mTouch.delta = d;
                mTouch.totalDelta = mTouch.totalDelta + d;
                mTouch.pos = mTouch.pos + d;
                if (mTouch.dragged == null)
                {
                    mTouch.dragged = go;
                }
                mTouch.dragStarted = true;
                mTouch.touchBegan = false;
                isDragging = true;
                break;
            case "OnDragOver":
            case "OnDragOut":
            case "OnClick":
            case "OnDoubleClick":
                mTouch.current = go;
                break;
        }
    }

    private static void EndTouchEvent(string funcName, object obj, bool draggingBefore)
    {
        if (funcName == "OnDrag")
        {
            isDragging = draggingBefore;
        }
        else if (funcName == "OnPress" && obj is bool && !(bool)obj)
        {
            mTouch.last = mTouch.pressed;
            mTouch.pressed = null;
            mTouch.dragged = null;
            mTouch.pressStarted = false;
            mTouch.dragStarted = false;
            isDragging = false;
        }
        else if (funcName == "OnClick")
        {
            mTouch.last = mTouch.current;
        }
    }

    private static Camera FindEventCamera()
    {
        if (current != null)
        {
            Camera cam = current.GetComponent<Camera>();
            if (cam != null)
            {
                return cam;
            }
        }
        UICamera uiCam = Object.FindObjectOfType(typeof(UICamera)) as UICamera;
        if (uiCam != null)
        {
            return uiCam.GetComponent<Camera>();
        }
        return Camera.main;
    }
}
