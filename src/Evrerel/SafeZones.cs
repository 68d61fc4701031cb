using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// The screen edges the interface keeps clear of (notches, rounded corners, home bars), in
    /// pixels. The desktop player's window has none.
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
