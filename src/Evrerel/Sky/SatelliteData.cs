/*
 * Plain row types for SQLite mapping: one pairs a NORAD ID with a standard magnitude, the other
 * holds a satellite's model tag, launch site, launch time and rotation parts.
 */
using SQLite;
using UnityEngine;

namespace Evrerel.Sky
{
    public class SatelliteMagnitude
    {
        public int noradID { get; set; }
        public float stdmag { get; set; }
    }

    public class SatelliteObject : ILaunched
    {
        public int noradID { get; set; }
        public string modelTag { get; set; }
        public int launchSiteID { get; set; }
        public double launchTime { get; set; }
        public float baseRotationX { get; set; }
        public float baseRotationY { get; set; }
        public float baseRotationZ { get; set; }
        public float baseRotationAngle { get; set; }

        /// <summary>
        /// Kept out of the SQLite column mapping; it returns the identity rotation.
        /// </summary>
        [Ignore]
        public Quaternion baseRotation { get { return Quaternion.identity; } }
    }
}
