// Stands in for the device's safe-area query (notches, rounded corners, home bars): the desktop
// player's window has none, so every inset is 0.
using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// The screen edges the interface keeps clear of, in pixels.
    /// </summary>
    public class SafeZones
    {
        public struct Insets
        {
            public int left;
            public int right;
            public int top;
            public int bottom;
        }

        public static Insets GetInterfaceSafeZoneInsets()
        {
            return new Insets();
        }
    }
}
