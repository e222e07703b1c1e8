// Stand-in for the Unity engine: the mouse, keys and axes, as the host sets them for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { A, D, S, W }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static readonly bool[] mouseButtons = new bool[3];
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly bool[] heldLastFrame = new bool[3];

        public static bool GetMouseButton(int button) => mouseButtons[button];
        public static bool GetMouseButtonDown(int button) => mouseButtons[button] && !heldLastFrame[button];
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// An unknown axis name gives 0 in this stub, whereas Unity throws an ArgumentException.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        internal static void EndFrame() => mouseButtons.CopyTo(heldLastFrame, 0);
    }
}
