using System;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class ClockTests : EngineTest
{
	// The clock is the program's own singleton: the next test gets a new one, not these limits.
	public override void Dispose()
	{
		TimeManager.Instance = null;
		base.Dispose();
	}

	static double NowJD()
	{
		return DateTime.UtcNow.ToOADate() + 2415018.5;
	}

	[Fact]
	public void NowModeFollowsTheRealClock()
	{
		TimeManager.Instance = null;
		TimeManager clock = SolarWalkTimeManager.Instance;
		clock.Update();
		Assert.Equal( NowJD(), clock.JD, 1e-4 );
	}

	[Fact]
	public void OutsideNowModeTheClockMovesByItsSpeedWithinItsLimits()
	{
		TimeManager.Instance = null;
		TimeManager clock = SolarWalkTimeManager.Instance;
		clock.JD = 2460000;
		clock.JDspeed = 5;   // days per second
		Assert.False( clock.NowMode );
		clock.Update();
		Assert.Equal( 2460000 + 5.0 * Time.deltaTime, clock.JD, 1e-9 );

		clock.MaxJD = 2460000.1;
		clock.Update();
		clock.Update();
		Assert.Equal( 2460000.1, clock.JD );
	}
}
