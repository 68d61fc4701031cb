// Quality stands in for the phone builds' grading of the device by model: it is fixed at the top
// tier, the desktop player's. The other members read the machine.
using System.Globalization;
using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// What the program needs to know about the device it runs on.
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// Graphics tier from 0 to 10 that FeatureAvailability reads.
        /// </summary>
        public static int Quality
        {
            get { return 10; }
        }

        /// <summary>
        /// Whether the user's clock shows AM/PM.
        /// </summary>
        public static bool Is12HourFormat
        {
            get { return CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t"); }
        }

        public static bool IsPortrait
        {
            get { return Screen.height > Screen.width; }
        }
    }
}
