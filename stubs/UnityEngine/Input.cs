// Stand-in for the Unity engine (UnityEngine): Input with no device; the host may press a key for one frame
// and tap the screen with the mouse (pressed for a frame, released the next).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Escape = 27,
        F = 102,
        U = 117,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad8 = 264,
        Keypad9 = 265,
        F11 = 292,
        Menu = 319,
        JoystickButton6 = 336,
        JoystickButton7 = 337
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        internal static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        static Vector3 pointer;
        static int tapFrames;
        static bool mouseDown, mouseUp;

        internal static void Tap(Vector3 position)
        {
            pointer = position;
            tapFrames = 2;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
            mouseDown = tapFrames == 2;
            mouseUp = tapFrames == 1;
            if (tapFrames > 0) tapFrames--;
        }

        internal static void EndFrame()
        {
            down.Clear();
            mouseDown = mouseUp = false;
        }

        internal static void Forget()
        {
            pressed.Clear();
            down.Clear();
            tapFrames = 0;
            mouseDown = mouseUp = false;
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// A key counts as held only in the frame it was pressed, so this equals GetKeyDown; in
        /// Unity it stays true until release.
        /// </summary>
        public static bool GetKey(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// Always false here, whereas Unity reports the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
        /// <summary>
        /// Always 0 here, whereas Unity reads the named axis.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetButtonDown(string buttonName) { return false; }

        public static void ResetInputAxes()
        {
        }

        public static Vector3 mousePosition
        {
            get { return pointer; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new System.ArgumentException("Index out of bounds.");
        }
    }
}
