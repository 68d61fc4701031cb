/*
 * Checks the shipped catalogue after a scene start: the number of objects of each kind and some
 * moons' parents, Mars's distances on a known date, and which objects stay locked until the store
 * reports a purchase. Each test calls Start, which clears the clock singleton, adds SkyCore and
 * runs one frame.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class CatalogueTests : EngineTest
{
	// As the player starts it, with the clock of a new run.
	static void Start()
	{
		// Cleared so the scene gets a new clock, not one left set by an earlier test.
		TimeManager.Instance = null;
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		EngineLoop.RunFrame();
	}

	static double AU( string value )
	{
		// "1.41 AU" gives 1.41; the dot is read whatever the culture, and a value in another unit
		// throws.
		return double.Parse( value.Replace( " AU", "" ), CultureInfo.InvariantCulture );
	}

	[Fact]
	public void TheShippedDataGivesEachKindItsNumberOfObjectsAndEachMoonItsParent()
	{
		Start();
		var expected = new Dictionary<SkyObjectType, int>
		{
			{ SkyObjectType.Star, 47 },
			{ SkyObjectType.Constellation, 24 },
			{ SkyObjectType.DeepSpace, 8 },
			{ SkyObjectType.MeteorShower, 8 },
			{ SkyObjectType.Planet, 36 },       // 36 rows of planets.sql less the unselectable Pluto barycentre, plus Ninth
			{ SkyObjectType.Asteroid, 5 },
			{ SkyObjectType.Dwarf, 4 },
			{ SkyObjectType.Comet, 5 },
			{ SkyObjectType.Satellite, 3 },     // Satellites/SLW2_v7.json
			{ SkyObjectType.Mission, Objects.Instance.santa == null ? 40 : 41 },   // the entries of Missions/Missions.json with an orbit, Santa in its season
		};
		// The whole map is compared, so a missing or extra kind fails as well as a wrong count.
		Assert.Equal( expected, Objects.Instance.map.ToDictionary( pair => pair.Key, pair => pair.Value.Count ) );

		var parents = new[] { ( "Moon", "Earth" ), ( "Phobos", "Mars" ), ( "Titan", "Saturn" ), ( "Charon", "Pluto Barycenter" ) };
		foreach( var (moon, parent) in parents )
			Assert.Equal( parent, SkyCore.solar.GetParentSolarObject( Objects.Instance.SolarObjectByTag( moon ) ).name );
	}

	[Fact]
	public void MarsIsAtItsKnownDistancesOnTheDayOfItsClosestApproachIn2020()
	{
		Start();
		TimeManager.Instance.JD = 2459129.1;   // 6 October 2020, 14:24 UTC
		EngineLoop.RunFrame();
		// Read back after the frame, which may move the clock, so distances are asked for at the
		// time the scene shows.
		double jd = TimeManager.Instance.JD;
		SolarObject mars = Objects.Instance.SolarObjectByTag( "Mars" );

		// Each within 1%: 1.41 AU from the Sun allows 1.3959 to 1.4241.
		Assert.InRange( AU( mars.GetValueForKey( "DISTANCE_FROM_SUN", jd, Objects.sun, SkyCore.navigator ) ), 1.41 * 0.99, 1.41 * 1.01 );
		Assert.InRange( AU( mars.GetValueForKey( "DISTANCE_FROM_EARTH", jd, Objects.sun, SkyCore.navigator ) ), 0.4149 * 0.99, 0.4149 * 1.01 );
	}

	[Fact]
	public void UntilPaidCraftSmallBodiesAndCharonAreLockedAndPlanetsAreNot()
	{
		Start();
		var map = Objects.Instance.map;
		var premium = new[] { SkyObjectType.Mission, SkyObjectType.Satellite, SkyObjectType.Asteroid, SkyObjectType.Dwarf, SkyObjectType.Comet }
			.SelectMany( type => map[type] ).Append( Objects.Instance.SolarObjectByTag( "Charon" ) ).ToList();
		// Charon sits in the planet list, so it is taken out here and checked with the locked
		// ones.
		var free = map[SkyObjectType.Planet].Where( obj => obj.name != "Charon" ).ToList();

		Assert.All( premium, obj => Assert.True( obj.IsLocked(), obj.name ) );
		Assert.All( free, obj => Assert.False( obj.IsLocked(), obj.name ) );

		// Restored in finally so later tests start unpaid.
		StoreManager.Instance.SetPaidForTests( true );
		try
		{
			Assert.All( premium, obj => Assert.False( obj.IsLocked(), obj.name ) );
		}
		finally
		{
			StoreManager.Instance.SetPaidForTests( false );
		}
	}
}
