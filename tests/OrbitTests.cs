using System;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Astronomy.Planets.Celestia.Rotation;
using Evrerel.MathLib;
using Evrerel.Sky;
using Xunit;

public class OrbitTests
{
	const double AU = 23481.07;   // Earth radii
	const double EarthRadiusKm = 6371;

	static BaseSolarObject Sun()
	{
		return new BaseSolarObject( "Sun", PrimaryPlanets.sun, null, 696000 );
	}

	[Theory]
	[InlineData( 2460680.06, 0.983327 )]   // perihelion, 4 January 2025
	[InlineData( 2460860.33, 1.016644 )]   // aphelion, 3 July 2025
	public void EarthIsAtItsKnownDistanceFromTheSun( double jd, double distanceAU )
	{
		var earth = new BaseSolarObject( "Earth", PrimaryPlanets.earth, Sun(), 6371 );
		Vector3D position = earth.GetHeliocentricEclipticPosition( jd );
		Assert.InRange( position.magnitude / AU, distanceAU - 0.001, distanceAU + 0.001 );
	}

	[Fact]
	public void TheMoonStaysWithinItsKnownDistancesOverAMonth()
	{
		var earth = new BaseSolarObject( "Earth", PrimaryPlanets.earth, Sun(), 6371 );
		var moon = new BaseSolarObject( "Moon", PrimaryPlanets.moon, earth, 1737 );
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
		double a = q / ( 1 - e );
		double r = a * ( 1 - e * Math.Cos( E ) );
		double trueAnomaly = 2 * Math.Atan( Math.Sqrt( ( 1 + e ) / ( 1 - e ) ) * Math.Tan( E / 2 ) );

		Vector3D position = orbit.PositionAtTime( jd );
		Vector3D pericenter = orbit.PositionAtTime( epoch );
		Assert.Equal( r, position.magnitude, r * 1e-9 );
		Assert.Equal( q, pericenter.magnitude, q * 1e-9 );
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
		Assert.True( Math.Abs( Dot( start, after ) ) > 1 - 1e-9 );
		Assert.True( Math.Abs( Dot( start, half ) ) < 1e-6 );
	}

	static double Dot( QuaternionD a, QuaternionD b )
	{
		return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
	}
}
