using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Which time to select when we select a search item
    /// </summary>
    public struct SelectTime : System.IEquatable<SelectTime>
    {
        /// <summary>
        /// When to select the time
        /// </summary>
        public enum SelectionMode
        {
            Nothing, // Do not select
            Exact, // Select the time in given JD
            Now, // Select the time in current device time
            ExactOrNothing // Keep the current time if it is within the given range, otherwise select the start JD
        }

        /// <summary>
        /// A default SelectTime has mode Nothing, the first enum value, and both JDs 0.
        /// </summary>
        private SelectionMode _mode;
        private double _jd1;
        private double _jd2;

        /// <summary>
        /// Select current device time
        /// </summary>
        public static SelectTime Now
        {
            get { return new SelectTime() { _mode = SelectionMode.Now }; }
        }

        /// <summary>
        /// Do not select time
        /// </summary>
        public static SelectTime Nothing
        {
            get { return new SelectTime() { _mode = SelectionMode.Nothing }; }
        }

        /// <summary>
        /// Select pre - defined time in a static jd
        /// </summary>
        public static SelectTime Exact(double jd)
        {
            return new SelectTime() { _mode = SelectionMode.Exact, _jd1 = jd };
        }

        /// <summary>
        /// Keep the current time if it is between the startJD and the endJD,
        /// otherwise select the startJD.
        /// </summary>
        public static SelectTime ExactOrNothing(double startJD, double endJD)
        {
            return new SelectTime() { _mode = SelectionMode.ExactOrNothing, _jd1 = startJD, _jd2 = endJD };
        }

        /// <summary>
        /// For logging
        /// </summary>
        public string Log
        {
            // _jd2 is not included.
            get { return string.Empty + _mode + ", jd = " + _jd1; }
        }

        /// <summary>
        /// Find target JD according to current time and given object
        /// </summary>
        /// <param name="obj">the object we are target in</param>
        /// <returns>returns target jd</returns>
        public double TargetJD(SkyObject obj)
        {
            // Starts from the current JD, which Nothing returns unchanged.
            var _targetJD = TimeManager.Instance.JD;

            switch (_mode)
            {
                case SelectionMode.Exact:
                    _targetJD = _jd1;
                    break;
                case SelectionMode.Now:
                    _targetJD = TimeUtils.GetNowJD();
                    break;
                case SelectionMode.ExactOrNothing:
                    // The range is inclusive at both ends. With range 100–200, a current JD of 150
                    // stays and 250 becomes 100.
                    if (_targetJD < _jd1 || _targetJD > _jd2)
                        _targetJD = _jd1;

                    break;
                default:
                    break;
            }
            return _targetJD;
        }

        /// <summary>
        /// Go to given JD.
        /// </summary>
        /// <param name="obj">The object we are target in</param>
        public void Select(SkyObject obj)
        {
            var _targetJD = TargetJD(obj);

            // Limits used for anything that isn't a mission. Missions use their own launch and
            // stop JDs.
            var launchJD = 1356538.5;
            var stopJD = 3912514.5;

            var mission = obj as MissionSolarObject;
            if (mission != null)
            {
                launchJD = mission.LaunchJD;
                stopJD = mission.StopJD;
            }

            // Nothing keeps the current time (and now mode) and only applies the limits.
            if (_mode == SelectionMode.Nothing)
                SolarWalkTimeManager.Instance.SetJDLimits(launchJD, stopJD);
            else
                SolarWalkTimeManager.Instance.SetJDAndLimits(_targetJD, launchJD, stopJD);
        }

        public bool Equals(SelectTime other)
        {
            return _mode == other._mode && _jd1 == other._jd1 && _jd2 == other._jd2;
        }

        public override bool Equals(object obj)
        {
            return obj is SelectTime && Equals((SelectTime)obj);
        }

        public override int GetHashCode()
        {
            return _mode.GetHashCode() ^ _jd1.GetHashCode();
        }
    }
}
