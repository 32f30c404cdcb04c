// Stand-in for Unity's UnityEngine.Input: the host sets the mouse before a frame; no key is pressed here.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Return,
        Escape,
        Space
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }
}
