// Stand-in for Unity's Input: not Unity. The host's `key` command sets the key state. The input
// manager's axes and buttons are read from keys: "Horizontal" from A/D and the left/right arrows,
// "Vertical" from S/W and the down/up arrows (raw, -1, 0 or 1, without Unity's smoothing), the
// game's buttons "Light Attack" and "Heavy Attack" from the left and right mouse buttons. The
// mouse axes ("Mouse X", "Mouse Y", "Mouse ScrollWheel") come from SetAxis and last one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> mouseAxes = new Dictionary<string, float> { ["Mouse X"] = 0f, ["Mouse Y"] = 0f, ["Mouse ScrollWheel"] = 0f };
        private static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode> { ["Light Attack"] = KeyCode.Mouse0, ["Heavy Attack"] = KeyCode.Mouse1 };

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        public static bool GetButton(string buttonName) => GetKey(Button(buttonName));
        public static bool GetButtonDown(string buttonName) => GetKeyDown(Button(buttonName));
        public static bool GetButtonUp(string buttonName) => GetKeyUp(Button(buttonName));

        private static KeyCode Button(string buttonName) =>
            buttons.TryGetValue(buttonName, out var key) ? key : throw new ArgumentException($"Input Button {buttonName} is not setup.");

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                default: return mouseAxes.TryGetValue(axisName, out var value) ? value : throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        private static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        /// <summary>Wheel notches this frame: ten times the "Mouse ScrollWheel" axis, which Unity scales by 0.1.</summary>
        public static Vector2 mouseScrollDelta => new Vector2(0f, mouseAxes["Mouse ScrollWheel"] * 10f);

        /// <summary>The host's part: a key goes down or up; GetKeyDown/GetKeyUp hold for that frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }

        /// <summary>The host's part: the mouse moved ("Mouse X", "Mouse Y") or its wheel turned ("Mouse ScrollWheel") this frame.</summary>
        public static void SetAxis(string axisName, float value)
        {
            if (!mouseAxes.ContainsKey(axisName)) throw new ArgumentException($"Input Axis {axisName} is not setup.");
            mouseAxes[axisName] = value;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var axis in new List<string>(mouseAxes.Keys)) mouseAxes[axis] = 0f;
        }
    }
}
