/*
 * Tracks a simulated Julian date that either follows the real clock (now mode) or moves from a
 * chosen date at a chosen speed in days per second. Update is meant to run once per frame. It
 * refreshes the real-time JD and advances the simulated JD by speed times Time.deltaTime, clamped
 * to MinJD..MaxJD. Setting JD or JDspeed leaves now mode, and setting NowMode back to true snaps
 * JD to the clock and restores real-time speed. Instance is created lazily on first read but can
 * be replaced through its setter.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class TimeManager
    {
        protected static TimeManager _instance;
        protected bool _nowMode = true;
        protected double _nowJD;
        protected double _JD;
        /// <summary>
        /// Real-time speed in days per second: one second of frame time advances JD by 1/86400 of a
        /// day.
        /// </summary>
        public static double NowSpeed = 1.0 / 86400;
        protected double _JDspeed = NowSpeed;
        protected bool _stopped = false;

        /// <summary>
        /// Per-instance bounds start at the Date range; both JD setting and Update clamp to them.
        /// </summary>
        public double MinJD = FromJD;
        public double MaxJD = ToJD;
        public double MaxSpeed = Double.PositiveInfinity;
        public const double FromJD = Date.FromJD;
        public const double ToJD = Date.ToJD;

       
        public TimeManager()
        {
            _nowJD = TimeUtils.GetNowJD();
            _JD = _nowJD;
        }

        public static TimeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TimeManager();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        public double NowJD
        {
            get { return _nowJD; }
        }

        public virtual bool NowMode
        {
            get { return _nowMode; }
            set
            {
                // Re-setting the current value does nothing, so a running date is not reset.
                if (_nowMode == value)
                {
                    return;
                }
                _nowMode = value;
                if (_nowMode)
                {
                    _JD = _nowJD = TimeUtils.GetNowJD();
                    _JDspeed = NowSpeed;
                }
            }
        }

        public double JD
        {
            set
            {
                NowMode = false;
                _JD = value.clamp(MinJD, MaxJD);
            }
            get { return _JD; }
        }

        public bool Stopped
        {
            get { return _stopped; }
        }

        public double JDspeed
        {
            set
            {
                _JDspeed = value.clamp(-MaxSpeed, MaxSpeed);
                NowMode = false;
                if (_JDspeed != 0 && _stopped)
                {
                    _stopped = false;
                }
            }
            get { return _JDspeed; }
        }

        /// <summary>
        /// Per-frame advance, e.g. speed 2 days/s with deltaTime 0.02 s gives 0.04 days.
        /// </summary>
        public double JDstep
        {
            get { return JDspeed * Time.deltaTime; }
        }

        public virtual double Update()
        {
            _nowJD = TimeUtils.GetNowJD();
            if (NowMode)
            {
                _JD = _nowJD;
                var clamped = _JD.clamp(MinJD, MaxJD);
                // If the real date lies outside the bounds, going through the JD setter pins JD to
                // the bound and also turns now mode off. Later frames then advance from that bound
                // at the still-set NowSpeed.
                if (clamped != JD)
                {
                    JD = clamped;
                }
            }
            else
            {
                // Example: JD 2451545.0 at NowSpeed with deltaTime 0.5 s gives about
                // 2451545.0000058 before clamping.
                _JD = (_JD + _JDspeed * Time.deltaTime).clamp(MinJD, MaxJD);
            }
            return _JD;
        }
    }
}
