// Stand-in for Control Freak 2 (ControlFreak2), the touch-controls asset: its input reports the
// engine's key state.
using UnityEngine;

namespace ControlFreak2
{
    public static class CF2Input
    {
        public static bool GetKeyDown(KeyCode key) { return Input.GetKeyDown(key); }
    }
}
