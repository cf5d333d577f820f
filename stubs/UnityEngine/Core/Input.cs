// Stand-in for UnityEngine (InputLegacyModule): the legacy input manager of a headless player: nothing is ever pressed.
using System;

namespace UnityEngine
{
    public enum KeyCode { B, LeftShift, LeftAlt }

    public class Input
    {
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static float GetAxisRaw(string axisName) => 0f;
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => false;
    }
}
