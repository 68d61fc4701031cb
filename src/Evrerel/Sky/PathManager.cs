/*
 * Holds static, assignable delegates that return path-prefix strings, some taking a SolarObject,
 * plus a UseStreamingAssets switch. Each delegate is null until something assigns it, and invoking
 * an unset one throws NullReferenceException.
 */
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky
{
    public class PathManager
    {
        public delegate string GetString();

        public delegate string GetStringForSolarObject(SolarObject solarObject);

        public static GetStringForSolarObject MissionSurfacePathPrefix;
        public static GetStringForSolarObject FakelandSurfacePathPrefix = null;
        
        public static GetString InteriorSurfacePathPrefix;

        public static GetString SatelliteModelPathPrefix;
        public static GetString DSOPathPrefix;
      
        public static GetString AsteroidSurfacePathPrefix;
        public static GetString DwarfSurfacePathPrefix;
        public static GetString CometSurfacePathPrefix;
        public static GetString SmallSurfacePathPrefix;

        /// <summary>
        /// Null means no override has been set.
        /// </summary>
        private static bool? _useStreamingAssets;
        public static bool UseStreamingAssets
        {
            get
            {
                // Without an override the getter answers true only in the macOS editor. Once the
                // setter has run, the stored value wins on every platform.
                if (_useStreamingAssets.HasValue) return _useStreamingAssets.Value;

                return Application.platform == RuntimePlatform.OSXEditor;
            }

            set { _useStreamingAssets = value; }
        }

    };
}
