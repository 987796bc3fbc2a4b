// Stand-in for the Unity engine (UnityEngine): input read by the game, fed by the host's device below.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static Vector3 mouse, lastMouse;
        internal static bool held, down, up;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Always 0 in this stub, which has no touch input, unlike Unity, where it counts the
        /// touches active this frame.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new System.ArgumentOutOfRangeException(nameof(index));
        /// <summary>
        /// Only button 0 is tracked here; Unity also reports the right (1) and middle (2) buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        /// <summary>"Mouse X" and "Mouse Y": the pointer's move this frame.</summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? (mouse.x - lastMouse.x) * 0.1f : axisName == "Mouse Y" ? (mouse.y - lastMouse.y) * 0.1f : 0;

        internal static void EndFrame()
        {
            down = up = false;
            lastMouse = mouse;
            keysDown.Clear();
            keysUp.Clear();
        }
    }
}
