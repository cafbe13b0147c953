// Stand-in for Unity's Input. The host or a test sets the values:
//   Input.SetKey(KeyCode, bool pressed), Input.SetMouseButton(int button, bool pressed): the held state changes at
//     once; GetKeyDown/Up and GetMouseButtonDown/Up answer true until the end of the next Host.Frame.
//   Input.mousePosition = v; Input.SetTouches(params Touch[]): kept until changed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static readonly HashSet<int> _buttons = new HashSet<int>(), _bDown = new HashSet<int>(), _bUp = new HashSet<int>();
        static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
        public static bool GetMouseButton(int button) { return _buttons.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return _bDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return _bUp.Contains(button); }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (_keys.Add(key)) _down.Add(key); }
            else if (_keys.Remove(key)) _up.Add(key);
        }
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed) { if (_buttons.Add(button)) _bDown.Add(button); }
            else if (_buttons.Remove(button)) _bUp.Add(button);
        }
        public static void SetTouches(params Touch[] touches) { _touches = touches ?? new Touch[0]; }

        internal static void EndFrame() { _down.Clear(); _up.Clear(); _bDown.Clear(); _bUp.Clear(); }
        internal static void Reset() { EndFrame(); _keys.Clear(); _buttons.Clear(); _touches = new Touch[0]; mousePosition = new Vector3(0f, 0f, 0f); }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { Escape = 27, A = 97, E = 101, F = 102, L = 108, P = 112, S = 115, T = 116, RightControl = 305, LeftControl = 306 }
}
