/*
 * Drives the speed of the simulated Julian-date clock on top of TimeManager. It adds an
 * optimal-speed mode, stop and speed-change callbacks, and a logarithmic mapping between a signed
 * slider progress and speed. UpdateSpeeds rescales the speed range, then keeps either the optimal
 * speed or the previous slider position. The JD limit methods narrow the allowed range inside
 * FromJD..ToJD.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;


namespace Evrerel.SolarWalk
{
	public class SolarWalkTimeManager : TimeManager
	{
		public Action UpdateProgress;
		bool _isOptimal;
		public Action OnStopTime;
		public Action OnSpeedChanged;

		public double MAX_SPEED_COEF = 1;
		double _optimalSpeed = 5.0;

		/// <summary>
		/// MaxSpeed is set before OptimalSpeed because the OptimalSpeed setter clamps to ±MaxSpeed;
		/// the field default of 5 is replaced here.
		/// </summary>
		public SolarWalkTimeManager()
		{
			MaxSpeed = 8;
			OptimalSpeed = 1;
		}

        /// <summary>
        /// A base-type or null shared instance is replaced by a new SolarWalkTimeManager on first
        /// read, so state held by a base-type instance is dropped.
        /// </summary>
        public new static SolarWalkTimeManager Instance
			{	
				get{ if(!(TimeManager._instance is SolarWalkTimeManager)){
							TimeManager._instance = new SolarWalkTimeManager();
					}
					return (SolarWalkTimeManager)TimeManager._instance;
					}
				set{TimeManager._instance = value;}
			}

		public double OptimalSpeed
		{
			get { return _optimalSpeed; }
			set { _optimalSpeed = MathEx.clamp( value, -MaxSpeed, MaxSpeed ); }
		}

		public void IsOptimal( bool optimal )
		{
			_isOptimal = optimal;
			if( _isOptimal )
				JDspeed = OptimalSpeed;
		}

		public void Stop()
		{
			JDspeed = 0.0;
			_stopped = true;
			if( OnStopTime != null )
				OnStopTime();
		}

		/// <summary>
		/// Zero speed counts as a stop and fires OnStopTime instead of OnSpeedChanged; any speed
		/// other than OptimalSpeed leaves optimal mode.
		/// </summary>
		public void SetSpeedExternal( double newSpeed )
		{
			JDspeed = MathEx.clamp( newSpeed, -MaxSpeed, MaxSpeed );
			if( JDspeed != OptimalSpeed )
				IsOptimal( false );

			if( JDspeed == 0 )
			{
				_stopped = true;
				if( OnStopTime != null )
					OnStopTime();
			}
			else
			{
				if( OnSpeedChanged != null )
					OnSpeedChanged();
			}
		}

		public void SetSpeed( double speed )
		{
			JDspeed = speed;
			IsOptimal( false );
		}

		public override bool NowMode
		{
			get { return _nowMode; }
			set
			{
				if( _nowMode == value )
					return;
				_nowMode = value;

				if( _nowMode )
				{
					_JD = _nowJD = TimeUtils.GetNowJD();
					_JDspeed = TimeManager.NowSpeed;
					IsOptimal( false );
				}
			}
		}

		void UpdateSpeeds( double newMaxSpeed, double newOptimalSpeed )
		{
			// Progress is read before MaxSpeed changes so a manual speed keeps its slider
			// position: speed 2 with max 8 is progress 0.5, and under a new max of 80 that becomes
			// 81^0.5−1 = 8.
			double prvProgress = SpeedProgress;
			MaxSpeed = newMaxSpeed;
			OptimalSpeed = newOptimalSpeed;

			if( _isOptimal )
				JDspeed = OptimalSpeed;
			if( !_nowMode && !_isOptimal )
				JDspeed = SpeedByProgress( prvProgress );

			if( _nowMode || _isOptimal )
				if( UpdateProgress != null )
					UpdateProgress();
		}

		public void UpdateSpeeds( double newMaxSpeed )
		{
			newMaxSpeed *= MAX_SPEED_COEF;
			newMaxSpeed = MathEx.clamp( newMaxSpeed, 10.0 * NowSpeed, 1500.0 );
			UpdateSpeeds( newMaxSpeed, newMaxSpeed/8.0 );
		}

		public void SetProgress( double progress )
		{
			SetSpeed( SpeedByProgress( progress ) );
		}

		public double SpeedByProgress( double progress )
		{
			// With MaxSpeed 8, progress 0.5 gives 9^0.5−1 = 2, progress ±1 gives ±8, and 0 gives
			// 0; ProgressBySpeed is the exact inverse.
			return Math.Sign( progress ) * ( Math.Pow( MaxSpeed + 1, Math.Abs( progress ) ) - 1.0 );
		}

		public double ProgressBySpeed( double speed )
		{
			return Math.Sign( speed ) * Math.Log( Math.Abs( speed ) + 1.0 ) / Math.Log( MaxSpeed + 1.0 );
		}

		public double SpeedProgress
		{
			get{ return ProgressBySpeed( JDspeed ); }
		}

		public void SetJDLimits( double minJDLimit, double maxJDLimit )
		{
			MinJD = Math.Max( FromJD, minJDLimit );
			MaxJD = Math.Min( ToJD, maxJDLimit );

			// If the current JD falls outside the narrowed range, now-mode is switched off before
			// JD moves to the nearest limit, e.g. JD 100 with limits 120..200 becomes 120.
			double newJD = MathEx.clamp( JD, MinJD, MaxJD );
			if( newJD != JD )
			{
				NowMode = false;
				JD = newJD;
			}
		}

		public void SetJDAndLimits( double newJD, double minJDLimit, double maxJDLimit )
		{
			// force to set new limits, disregarding the current JD
			MinJD = Math.Max( FromJD, minJDLimit );
			MaxJD = Math.Min( ToJD, maxJDLimit );
			JD = newJD;
		}
	}
}
