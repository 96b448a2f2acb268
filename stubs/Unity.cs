// Stand-in for the Unity engine: the keys QuickSave binds, MonoBehaviour, and the keys held this frame, which the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { F5 = 286, F9 = 290 }

    public class MonoBehaviour { }

    public static class Input
    {
        static HashSet<KeyCode> held = new(), previous = new();

        public static void SetHeld(params KeyCode[] keys)
        {
            previous = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
    }
}
