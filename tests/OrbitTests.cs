/*
 * Checks the orbit maths against known values and against itself: positions of bodies built on the
 * planets' shared body maths, a Kepler solve at near-parabolic eccentricity, a body's spin over
 * one rotation period, and how built missions pick and join their orbit segments. Positions come
 * out in Earth radii, so AU and EarthRadiusKm turn magnitudes into AU and kilometres. The mission
 * tests go through Mission first, which builds the whole sky and points the shared body maths back
 * at the catalogue's orbits after the other tests have used them.
 */
using System;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Astronomy.Planets.Celestia.Rotation;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class OrbitTests : EngineTest
{
	/// <summary>
	/// Dividing a magnitude by this gives AU, so the perihelion check accepts 0.982327 to 0.984327,
	/// a window of 0.001 AU on either side of 0.983327.
	/// </summary>
	const double AU = 23481.07;   // Earth radii
	const double EarthRadiusKm = 6371;

	static BaseSolarObject Sun()
	{
		return new BaseSolarObject( "Sun", PrimaryPlanets.sun, null, 696000 );
	}

	[Fact]
	public void EarthIsAtItsKnownDistanceFromTheSunAtPerihelion()
	{
		var earth = new BaseSolarObject( "Earth", PrimaryPlanets.earth, Sun(), 6371 );
		// 4 January 2025
		Vector3D position = earth.GetHeliocentricEclipticPosition( 2460680.06 );
		Assert.InRange( position.magnitude / AU, 0.982327, 0.984327 );
	}

	[Fact]
	public void TheMoonStaysWithinItsKnownDistancesOverAMonth()
	{
		var earth = new BaseSolarObject( "Earth", PrimaryPlanets.earth, Sun(), 6371 );
		var moon = new BaseSolarObject( "Moon", PrimaryPlanets.moon, earth, 1737 );
		// The Earth–Moon distance is the Moon's heliocentric position minus the Earth's at the
		// same date, in Earth radii, times 6371 for kilometres. It is sampled every 0.25 day,
		// which gives 120 samples over 30 days.
		double min = double.MaxValue, max = 0;
		for( double jd = 2460676.5; jd < 2460676.5 + 30; jd += 0.25 )
		{
			double km = ( moon.GetHeliocentricEclipticPosition( jd ) - earth.GetHeliocentricEclipticPosition( jd ) ).magnitude * EarthRadiusKm;
			min = Math.Min( min, km );
			max = Math.Max( max, km );
		}
		Assert.InRange( min, 356000, 370000 );
		Assert.InRange( max, 400000, 407000 );
	}

	[Fact]
	public void AKeplerSolveAtEccentricity097LandsOnTheRightPosition()
	{
		const double e = 0.97, q = 1e6, period = 1000, epoch = 2451545;
		var orbit = new EllipticalOrbit( q, e, 0, 0, 0, 0, period, epoch, false );
		// Eccentric anomaly 2 rad: mean anomaly E - e sin E.
		double E = 2.0;
		double M = E - e * Math.Sin( E );
		double jd = epoch + M / ( 2 * Math.PI ) * period;
		// a = q / (1 - e) makes q the pericentre distance. With 1e6 / 0.03, a ≈ 3.33e7. E = 2
		// gives M ≈ 2 - 0.97 × 0.909 ≈ 1.118 rad, jd ≈ epoch + 177.9, r ≈ 3.33e7 × 1.404 ≈ 4.68e7
		// and a true anomaly of about 2.983 rad.
		double a = q / ( 1 - e );
		double r = a * ( 1 - e * Math.Cos( E ) );
		double trueAnomaly = 2 * Math.Atan( Math.Sqrt( ( 1 + e ) / ( 1 - e ) ) * Math.Tan( E / 2 ) );

		Vector3D position = orbit.PositionAtTime( jd );
		Vector3D pericenter = orbit.PositionAtTime( epoch );
		Assert.Equal( r, position.magnitude, r * 1e-9 );
		Assert.Equal( q, pericenter.magnitude, q * 1e-9 );
		// Acos returns 0 to π, which matches the expected true anomaly only because E = 2 lies
		// below π. The position at the epoch is the pericentre, so its direction is where the
		// angle is zero.
		double angle = Math.Acos( Vector3D.Dot( position.normalized, pericenter.normalized ) );
		Assert.Equal( trueAnomaly, angle, 1e-9 );
	}

	[Fact]
	public void ABodyIsBackAtItsStartAfterOneSiderealPeriod()
	{
		IBodyMath earth = PrimaryPlanets.earth;
		double jd = 2460676.5;
		QuaternionD start = earth.GetSpin( jd );
		QuaternionD after = earth.GetSpin( jd + earth.RotationPeriod );
		QuaternionD half = earth.GetSpin( jd + earth.RotationPeriod / 2 );
		// For unit quaternions, the absolute dot is the cosine of half the turn between two spins,
		// and Abs is needed because q and -q are the same rotation. One full period gives about 1;
		// half a period is a half-turn, which gives about 0.
		Assert.True( Math.Abs( Dot( start, after ) ) > 1 - 1e-9 );
		Assert.True( Math.Abs( Dot( start, half ) ) < 1e-6 );
	}

	static double Dot( QuaternionD a, QuaternionD b )
	{
		return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
	}

	// A mission as the catalogue builds it from the shipped mission data, at the program's start.
	// The tests above build bodies of their own on the planets' shared body maths, which points
	// those maths at their orbits; they are pointed back at the catalogue's, as it built them.
	static BaseSolarObject Mission( string name )
	{
		TimeManager.Instance = null;
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		foreach( SolarObject body in Objects.Instance.solarObjects )
			body.baseObject.orbits[0].bodyMath.Cache = body.baseObject.orbits[0].orbit;
		return Objects.Instance.missionObjects.Find( mission => mission.name == name ).baseObject;
	}

	[Fact]
	public void OrbitByJDPicksTheSegmentWhoseDatesHoldTheDate()
	{
		BaseSolarObject mission = Mission( "Apollo 11 Eagle" );
		var orbits = mission.orbits;
		// Each segment but the last must own its start and its midpoint. A date 10 days before the
		// first start falls to the first segment, and one 10 days past the last start falls to the
		// last.
		Assert.Equal( 9, orbits.Count );
		for( int i = 0; i + 1 < orbits.Count; i++ )
		{
			Assert.Same( orbits[i], mission.OrbitByJD( orbits[i].startJD ) );
			Assert.Same( orbits[i], mission.OrbitByJD( ( orbits[i].startJD + orbits[i].finishJD ) / 2 ) );
		}
		Assert.Same( orbits[0], mission.OrbitByJD( orbits[0].startJD - 10 ) );
		Assert.Same( orbits[8], mission.OrbitByJD( orbits[8].startJD + 10 ) );
	}

	[Theory]
	[InlineData( "Apollo 11 Eagle" )]         // Earth and Moon legs, landing, lift-off
	[InlineData( "Pioneer Venus Orbiter" )]   // launch, transfer round the Sun, Venus orbit
	public void ConsecutiveSegmentsOfABuiltMissionMeetAtTheirBoundary( string name )
	{
		BaseSolarObject mission = Mission( name );
		const double dt = 1e-7;   // days, about 9 ms
		for( int i = 1; i < mission.orbits.Count; i++ )
		{
			double jd = mission.orbits[i].startJD;
			BaseSolarObject parent = mission.orbits[i - 1].parent;
			Vector3D before = mission.GetHeliocentricEclipticPosition( jd - dt ) - parent.GetHeliocentricEclipticPosition( jd - dt );
			Vector3D after = mission.GetHeliocentricEclipticPosition( jd + dt ) - parent.GetHeliocentricEclipticPosition( jd + dt );
			// Both sides are measured from the previous segment's parent, so the parent's own
			// motion cancels out. A change under 0.1% of that distance across the 2e-7 day gap
			// counts as meeting.
			Assert.True( ( after - before ).magnitude < 1e-3 * before.magnitude, name + " jumps at the start of segment " + i );
		}
	}
}
