/*
 * Scene-wide input layer that turns mouse or touch data into per-frame press, drag, click, scroll,
 * pinch and two-finger rotation state. Update first runs ProcessNGUI, which blocks gameplay
 * queries while a press that started over the UI camera's layer is held. It then feeds the mouse
 * buttons and, on touch platforms, each finger through ProcessMouseOrTouch, the shared state
 * machine that decides drag versus click. Queries read mouse slot 0 when the mouse path is active
 * and the touch entries otherwise, so they reflect the current frame only after Update has run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InputManager : SingletonOneScene<InputManager>
{
    private const int DEFAULT_TOUCH_ID = 0;

    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public bool pressStarted;
        public bool dragStarted;
        public bool click;
        public bool touchBegan = true;
    }

    private Vector2 _lastTouchPosition;

    public float mouseDragTreshold = 0.02f;
    public float touchDragTreshold = 0.03f;
    public float rotationGestureMinAngle = 10f;
    public float touchPinchMin = 0.1f;

    private bool _isEditor;
    /// <summary>
    /// One entry per mouse button 0 to 2; ProcessMouseOrTouch tells these apart from touches by
    /// reference to choose the drag threshold.
    /// </summary>
    private MouseOrTouch[] _mouse = new MouseOrTouch[] { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
    /// <summary>
    /// Active touches keyed by finger id. A touch that ended as a click stays one extra frame so
    /// IsClicked can report it.
    /// </summary>
    private Dictionary<int, MouseOrTouch> _touches = new Dictionary<int, MouseOrTouch>();
    private bool _useMouse = true;
    private bool _useTouch = true;

    private bool _uiProcessInput = false;
    private bool _uiProcessEnd = false;

    private Camera _uiCamera;

    private bool _rotateGesture = false;
    private bool _rotateStarted = false;
    private Vector2 _startRotationVector;
    private float _currentRotationAngle = 0;

    /// <summary>
    /// Sum of absolute pinch deltas since two or more fingers went down; GetScrollDelta ignores
    /// pinching until this exceeds touchPinchMin.
    /// </summary>
    private float _overallPinch = 0;

    public void Awake()
    {
        // Mobile uses only touches and the editor only the mouse. Other platforms keep both flags
        // true, so the mouse path drives the queries there.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.Android)
        {
            _useMouse = false;
            _useTouch = true;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor ||
                 Application.platform == RuntimePlatform.OSXEditor)
        {
            _isEditor = true;
            _useTouch = false;
        }

        UICamera uiCam = (UICamera)FindObjectOfType(typeof(UICamera));
        if (uiCam != null)
        {
            _uiCamera = uiCam.camera;
        }
    }

    public void Update()
    {
        ProcessNGUI();

        if (_useMouse || (_useTouch && _isEditor))
        {
            ProcessMouse();
        }

        if (_useTouch)
        {
            ProcessTouches();
            ProcessRotationGesture();
        }
    }

    public Vector2 GetPosition()
    {
        Vector2 newPos = Vector2.zero;

        if (_useMouse || (_useTouch && _isEditor))
        {
            newPos = _mouse[0].pos;
        }
        else
        {
            // On touch devices this returns the first touch entry in dictionary enumeration order,
            // while IsPressed, IsClicked and IsDrag look up finger id 0.
            foreach (KeyValuePair<int, MouseOrTouch> touch in _touches)
            {
                newPos = touch.Value.pos;
                break;
            }
        }

        return newPos;
    }

    public bool IsPressed()
    {
        if (_uiProcessInput)
        {
            return false;
        }

        bool result = false;

        if (_useMouse || (_useTouch && _isEditor))
        {
            result = _mouse[0].pressStarted;
        }
        else
        {
            MouseOrTouch touch;
            if (_touches.TryGetValue(DEFAULT_TOUCH_ID, out touch))
            {
                result = touch.pressStarted;
            }
        }

        return result;
    }

    public bool IsClicked()
    {
        if (_uiProcessInput)
        {
            return false;
        }

        bool result = false;

        if (_useMouse || (_useTouch && _isEditor))
        {
            result = _mouse[0].click;
        }
        else
        {
            MouseOrTouch touch;
            if (_touches.TryGetValue(DEFAULT_TOUCH_ID, out touch))
            {
                result = touch.click;
            }
        }

        return result;
    }

    public bool IsDrag()
    {
        if (_uiProcessInput)
        {
            return false;
        }

        bool result = false;

        if (_useMouse || (_useTouch && _isEditor))
        {
            result = _mouse[0].dragStarted;
        }
        else
        {
            MouseOrTouch touch;
            if (_touches.TryGetValue(DEFAULT_TOUCH_ID, out touch))
            {
                result = touch.dragStarted;
            }
        }

        return result;
    }

    public Vector2 GetDelta()
    {
        Vector2 newPos = Vector2.zero;

        if (_useMouse || (_useTouch && _isEditor))
        {
            newPos = _mouse[0].delta;
        }
        else
        {
            foreach (KeyValuePair<int, MouseOrTouch> touch in _touches)
            {
                newPos = touch.Value.delta;
                break;
            }
        }

        return newPos;
    }

    public bool IsScrolled()
    {
        if (_uiProcessInput)
        {
            return false;
        }
        float delta = GetScrollDelta();
        return Mathf.Abs(delta) > float.Epsilon;
    }

    public float GetScrollDelta()
    {        
        float result = 0;

        if (_useMouse || (_useTouch && _isEditor))
        {
            result = Input.GetAxis("Mouse ScrollWheel");
            
        }
        else
        {
            result = GetPinchDelta();

            // Pinching counts as scrolling only after the accumulated pinch passes touchPinchMin;
            // below that the result is 0.
            if (_overallPinch < touchPinchMin)
            {
                result = 0;
            }
        }

        return result;
    }

    public bool IsRotating()
    {
        return !_uiProcessInput && _rotateStarted;
    }

    public float GetRotationAngle()
    {
        return _currentRotationAngle;
    }

    public bool IsUseMouse()
    {
        return _useMouse;
    }

    public int GetTouchCount()
    {
        return _touches.Count;
    }

    // if we touch or click NGUI at current frame, prevent input within whole frame
    private void ProcessNGUI()
    {
        if (_uiCamera == null) return;

        // The release frame is still blocked. A release sets _uiProcessEnd, and the block lifts
        // only at the start of the next frame, so the click that ProcessMouse produces on release
        // is suppressed too.
        if (_uiProcessEnd)
        {
            _uiProcessEnd = false;
            _uiProcessInput = false;
        }

        if (_uiProcessInput)
        {
            if (!Input.GetMouseButton(0))
            {
                _uiProcessEnd = true;
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 mousePos;
                mousePos.x = Input.mousePosition.x;
                mousePos.y = Input.mousePosition.y;
                mousePos.z = 0;

                // Raycasts from the mouse position against only the UI camera's layer; a hit marks
                // the whole press as UI input.
                int mask = 1 << _uiCamera.gameObject.layer;
                RaycastHit hit;
                Ray uiRay = _uiCamera.ScreenPointToRay(mousePos);
                if (Physics.Raycast(uiRay.origin, uiRay.direction, out hit, Mathf.Infinity, mask))
                {
                    _uiProcessInput = true;
                }
            }
        }
    }
    
    private void ProcessMouse()
    {
        _mouse[0].pos = Input.mousePosition;
        _mouse[0].delta = _mouse[0].pos - _lastTouchPosition;
        _lastTouchPosition = _mouse[0].pos;

        for (int i = 0; i < _mouse.Length; i++)
        {
            // All three slots share button 0's position and delta, and each slot then tracks its
            // own button's down and up.
            _mouse[i].pos = _mouse[0].pos;
            _mouse[i].delta = _mouse[0].delta;
            ProcessMouseOrTouch(_mouse[i], Input.GetMouseButtonDown(i), Input.GetMouseButtonUp(i));
        }
    }

    private void ProcessTouches()
    {
        int count = Input.touchCount;

        List<int> toRemove = new List<int>();
        // Drop touches that produced a click last frame, so a click is visible for exactly one
        // frame.
        foreach (KeyValuePair<int, MouseOrTouch> touch in _touches)
        {
            if (touch.Value.click)
            {
                toRemove.Add(touch.Key);
            }
        }
        foreach (int removeId in toRemove)
        {
            _touches.Remove(removeId);
        }

        for (int i = 0; i < count; ++i)
        {
            Touch t = Input.GetTouch(i);

            MouseOrTouch newTouch = GetOrCreateTouch(t.fingerId);
            // A finger first seen mid-touch (touchBegan still true) is handled as a fresh press,
            // and its first delta is zero.
            bool pressed = t.phase == TouchPhase.Began || newTouch.touchBegan;
            bool unpressed = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
            newTouch.touchBegan = false;

            if (pressed)
            {
                newTouch.delta = Vector2.zero;
            }
            else
            {
                newTouch.delta = t.position - newTouch.pos;
            }

            newTouch.pos = t.position;

            _lastTouchPosition = newTouch.pos;
            ProcessMouseOrTouch(newTouch, pressed, unpressed);

            // An ended touch that did not click is removed at once; a clicking one waits for the
            // next frame's cleanup.
            if (unpressed && !newTouch.click)
            {
                _touches.Remove(t.fingerId);
            }
        }

        if (count > 1)
        {
            _overallPinch += Mathf.Abs(GetPinchDelta());      
        }
        else
        {
            _overallPinch = 0;
        }
    }

    private void ProcessMouseOrTouch(MouseOrTouch obj, bool pressed, bool unpressed)
    {
        bool mouse = obj == _mouse[0] || obj == _mouse[1] || obj == _mouse[2];
        float toleranceFactor = mouse ? mouseDragTreshold : touchDragTreshold;
        // The drag threshold is a fraction of screen width. On a 1920 px wide screen the mouse
        // needs 0.02 × 1920 = 38.4 px of net movement since the press before dragStarted is set.
        toleranceFactor *= Screen.width;

        // click is set only on a release that followed a press without a drag, and it is cleared
        // again on the next call.
        obj.click = false;

        if (pressed)
        {
            obj.pressStarted = true;
            obj.dragStarted = false;
            obj.totalDelta = Vector2.zero;
        }
        else
        {
            float toleranceSQR = obj.delta.sqrMagnitude;

            if (Mathf.Abs(toleranceSQR) > float.Epsilon)
            {
                obj.totalDelta += obj.delta;               

                toleranceSQR = obj.totalDelta.magnitude;

                if (!obj.dragStarted && toleranceFactor < toleranceSQR)
                {
                    obj.dragStarted = true;
                }
            }
        }

        if (unpressed)
        {
            if (obj.pressStarted && !obj.dragStarted)
            {
                obj.click = true;
            }

            obj.pressStarted = false;
            obj.dragStarted = false;
            obj.totalDelta = Vector2.zero;
        }
    }

    private void ProcessRotationGesture()
    {
        if (_touches.Count < 2)
        {
            _rotateGesture = false;
            _rotateStarted = false;
            return;
        }

        MouseOrTouch touch1 = _touches.ElementAt(0).Value;
        MouseOrTouch touch2 = _touches.ElementAt(1).Value;

        if (!_rotateGesture)
        {
            _startRotationVector = touch2.pos - touch1.pos;
            _rotateGesture = true;
        }
        else
        {
            Vector2 currentVector = touch2.pos - touch1.pos;
            _currentRotationAngle = Vector2.Angle(_startRotationVector, currentVector);
            if (!_rotateStarted)
            {
                _rotateStarted = Mathf.Abs(_currentRotationAngle) > rotationGestureMinAngle;
            }

            // check direction
            Vector3 cross = Vector3.Cross(_startRotationVector, currentVector);
            // Vector2 converts to Vector3 with z 0, so cross.z is x1*y2 - y1*x2. A negative value
            // means the fingers turned clockwise from the start vector, which makes the angle
            // negative.
            if (cross.z < 0)
            {
                _currentRotationAngle = -_currentRotationAngle;
            }
        }
    }

    private MouseOrTouch GetOrCreateTouch(int id)
    {
        MouseOrTouch result;
        if (!_touches.TryGetValue(id, out result))
        {
            result = new MouseOrTouch();
            result.touchBegan = true;
            _touches[id] = result;
        }

        return result;
    }

    // uses the first 2 touches; with fewer touches returns zero
    // value may be negative (getting closer), or positive (getting further apart)
    private float GetPinchDelta()
    {
        if (_touches.Count < 2)
        {
            return 0;
        }

        MouseOrTouch touch1 = _touches.ElementAt(0).Value;
        MouseOrTouch touch2 = _touches.ElementAt(1).Value;

        float deltaMagnitudeDiff = 0;

        // Pinch is measured only while both fingers are dragging. Distances are converted to
        // screen fractions and the change is scaled by 10; for example, on a 1000×1000 screen,
        // fingers moving from 200 px to 300 px apart give (0.3 - 0.2) × 10 = 1.
        if (touch1.dragStarted && touch2.dragStarted)
        {
            Vector2 newDistance = touch1.pos - touch2.pos;
            Vector2 oldDistance = (touch1.pos - touch1.delta) - (touch2.pos - touch2.delta);
            newDistance = ConvertToRelative(newDistance);
            oldDistance = ConvertToRelative(oldDistance);

            deltaMagnitudeDiff = newDistance.magnitude - oldDistance.magnitude;

            deltaMagnitudeDiff *= 10;
        }

        return deltaMagnitudeDiff;
    }

    private static Vector2 ConvertToRelative(Vector2 pixel)
    {
        return new Vector2((pixel.x / Screen.width), (pixel.y / Screen.height));
    }
}
